/*
 * WPF attached properties that report a control event. Setting EventName on a FrameworkElement
 * attaches an Interactivity EventTrigger for the event of that name. When the event fires, the
 * EventID and the Parameters' names and values are sent as one EventReport to the collection
 * attached to the main window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using SOLLEVO.InfoCollection.Environments;
using EventTrigger = System.Windows.Interactivity.EventTrigger;
using TriggerBase = System.Windows.Interactivity.TriggerBase;

namespace SOLLEVO.InfoCollection.Extensions
{
    public class ReportAction
    {
        /// <summary>
        /// 标识控件事件标识ID 的依赖属性
        /// </summary>
        public static readonly DependencyProperty EventIDProperty =
            DependencyProperty.RegisterAttached("EventID", typeof(string), typeof(ReportAction), new PropertyMetadata(string.Empty));

        /// <summary>
        /// 标识控件事件名称的 依赖属性
        /// </summary>
        public static readonly DependencyProperty EventNameProperty =
            DependencyProperty.RegisterAttached("EventName", typeof(string), typeof(ReportAction), new PropertyMetadata(string.Empty, OnEventNameChanged));

        /// <summary>
        /// 标识参数集合 的依赖属性
        /// </summary>
        public static readonly DependencyProperty ParametersProperty =
            DependencyProperty.RegisterAttached("Parameters", typeof(ObservableCollection<Parameter>), typeof(Button), new PropertyMetadata(new ObservableCollection<Parameter>()));

        /// <summary>
        /// 获取标识控件事件标识ID的属性值
        /// </summary>
        /// <param name="obj">待获取依赖属性的控件</param>
        /// <returns>标识控件事件标识ID的属性值</returns>
        public static string GetEventID(DependencyObject obj)
        {
            return (string)obj.GetValue(EventIDProperty);
        }

        /// <summary>
        /// 设置标识控件事件标识ID的属性值
        /// </summary>
        /// <param name="obj">待设置依赖属性的控件</param>
        /// <param name="value">标识控件事件标识ID的属性值</param>
        public static void SetEventID(DependencyObject obj, string value)
        {
            obj.SetValue(EventIDProperty, value);
        }

        /// <summary>
        /// 获取标识控件事件名称的属性值
        /// </summary>
        /// <param name="obj">待获取依赖属性的控件</param>
        /// <returns>标识控件事件名称的属性值</returns>
        public static string GetEventName(DependencyObject obj)
        {
            return (string)obj.GetValue(EventNameProperty);
        }

        /// <summary>
        /// 设置标识控件事件名称的属性值
        /// </summary>
        /// <param name="obj">待设置依赖属性的控件</param>
        /// <param name="value">标识控件事件名称的属性值</param>
        public static void SetEventName(DependencyObject obj, string value)
        {
            obj.SetValue(EventNameProperty, value);
        }

        /// <summary>
        /// 获取标识参数集合的属性值
        /// </summary>
        /// <param name="obj">待获取依赖属性的控件</param>
        /// <returns>标识参数集合的属性值</returns>
        public static ObservableCollection<Parameter> GetParameters(DependencyObject obj)
        {
            return (ObservableCollection<Parameter>)obj.GetValue(ParametersProperty);
        }

        /// <summary>
        /// 设置标识参数集合的的属性值
        /// </summary>
        /// <param name="obj">待设置依赖属性的控件</param>
        /// <param name="value">标识参数集合的属性值</param>
        public static void SetParameters(DependencyObject obj, ObservableCollection<Parameter> value)
        {
            obj.SetValue(ParametersProperty, value);
        }

        private static void OnEventNameChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // Objects that are not FrameworkElements get no trigger and never report.
            if (dp is FrameworkElement)
            {
                var eventName = GetEventName(dp);

                // A new collection per control; any Parameters set before EventName are replaced
                // when it is stored below.
                var parameterCollection = new ObservableCollection<Parameter>();
                parameterCollection.CollectionChanged += (ss, arg) =>
                {
                    // Without an attached Parameter.DataContext, the control's own DataContext.
                    var parentDataContext = Parameter.GetDataContext(dp) ?? ((FrameworkElement)dp).DataContext;
                    // NewItems is null for Reset and Remove notifications: nothing was added.
                    if (arg.NewItems == null)
                    {
                        return;
                    }
                    foreach (var item in arg.NewItems)
                    {
                        if (item is Parameter p)
                        {
                            // DataContext is taken when a Parameter is added, not when the event
                            // fires.
                            p.DataContext = parentDataContext;
                        }
                    }
                };

                // Parameters added to the control after this line go into this collection and so
                // get the DataContext handler.
                SetParameters(dp, parameterCollection);

                var trigger = new EventTrigger(eventName)
                {
                    SourceObject = dp
                };
                // Parameters and EventID are read when the event fires, so later changes to them
                // take effect.
                trigger.PreviewInvoke += (sender, arg) =>
                {
                    Invoke(GetParameters(dp), GetEventID(dp));
                };
                trigger.Attach(dp);
            }
        }

        protected static void Invoke(ObservableCollection<Parameter> parameters, string eventID)
        {
            // Before a main window exists, nothing is reported.
            if (Application.Current.MainWindow == null)
            {
                return;
            }

            // The target collection is the one attached to the main window, so controls in any
            // window report to it.
            var collection = EventAttachExtension.GetInfoCollection(Application.Current.MainWindow);

            if (collection == null)
            {
                return;
            }

            // Checks that the parameter names are unique: with names "a", "a" and "b" there are 2
            // distinct keys but 3 items, so this throws inside the event handler.
            if (parameters.GroupBy(x => x.PropertyName).Select(x => x.Key).Count() != parameters.Count)
            {
                throw new ArgumentException(eventID + " :重复的parameter name");
            }

            // A null Value is sent as a null string. A null PropertyName would throw, because
            // Dictionary rejects null keys.
            var parameterDictionary = parameters.ToDictionary(p => p.PropertyName, p => p.Value?.ToString());
            // Sends the single event using the default init info.
            collection.ReportEvent(CollectionInitInfoManager.GetInstance().GetDefaultCollectionInitInfo(), new EventReport[] { new EventReport(eventID, parameterDictionary) });

        }
    }
}
