using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Sytazo.Windows.Notifications;


namespace SOLLEVO.UIStandard
{
    public class ResourceDictionary : System.Windows.ResourceDictionary, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {

        private bool _contentLoaded;

        private void OnContentDialogUnloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ((ContentDialog)sender).Owner?.Focus();
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (this._contentLoaded) return;
            this._contentLoaded = true;
            Uri resourceLocater = new Uri("/SOLLEVO.UIStandard;component/styles_/style.contentdialog.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocater);
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            this._contentLoaded = true;
        }

        [DebuggerNonUserCode]
        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    EventSetter eventSetter = new EventSetter();
                    eventSetter.Event = FrameworkElement.UnloadedEvent;
                    eventSetter.Handler = new System.Windows.RoutedEventHandler(this.OnContentDialogUnloaded);
                    ((System.Windows.Style)(target)).Setters.Add(eventSetter);
                    break;
                default:
                    break;
            }
        }
    }
}
