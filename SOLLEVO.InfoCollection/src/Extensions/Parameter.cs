using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;

namespace SOLLEVO.InfoCollection.Extensions
{
    /// <summary>
    /// Derives from FrameworkElement so that PropertyName and Value can be set through bindings.
    /// </summary>
    [DebuggerDisplay("{PropertyName},{Value}")]
    public class Parameter : FrameworkElement
    {
        /// <summary>
        /// A separate attached property on Parameter, registered under the same name as
        /// FrameworkElement.DataContext.
        /// </summary>
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.RegisterAttached(nameof(DataContext), typeof(object), typeof(Parameter), new PropertyMetadata(null, OnDataContextChanged));
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(nameof(PropertyName), typeof(string), typeof(Parameter), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(Parameter), new PropertyMetadata(null, OnValuePropertyChanged));

        /// <summary>
        /// Static, so all Parameter instances share it. It holds the last value set, or null when
        /// that value was not a FrameworkElement.
        /// </summary>
        private static DependencyObject _dataContextElement;

        public Parameter()
        {
            // Queued at DataBind priority so it runs after pending bindings have been applied.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var propertyName = this.PropertyName;
                var dc = DataContext;
            }), DispatcherPriority.DataBind);
        }
        public static object GetDataContext(DependencyObject obj)
        {
            return obj.GetValue(DataContextProperty);
        }

        public static void SetDataContext(DependencyObject obj, object value)
        {
            obj.SetValue(DataContextProperty, value);
        }

        private static void OnDataContextChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            _dataContextElement = e.NewValue as FrameworkElement;
        }

        public string PropertyName
        {
            get { return (string)GetValue(PropertyNameProperty); }
            set { SetValue(PropertyNameProperty, value); }
        }

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValuePropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
        }
    }
}
