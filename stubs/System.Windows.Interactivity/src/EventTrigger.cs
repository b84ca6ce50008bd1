// Stand-in for System.Windows.Interactivity (the Blend SDK, not served here), written from its
// caller (011 ReportAction): an EventTrigger that listens to a named routed or CLR event of its
// source object and raises PreviewInvoke each time the event fires.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace System.Windows.Interactivity
{
    public class PreviewInvokeEventArgs : EventArgs
    {
        public bool Cancelling { get; set; }
    }

    public abstract class TriggerBase
    {
        public DependencyObject AssociatedObject { get; private set; }

        public event EventHandler<PreviewInvokeEventArgs> PreviewInvoke;

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = dependencyObject;
            OnAttached();
        }

        protected abstract void OnAttached();

        protected void InvokeActions(object parameter)
        {
            PreviewInvoke?.Invoke(this, new PreviewInvokeEventArgs());
        }
    }

    public class EventTrigger : TriggerBase
    {
        public EventTrigger(string eventName)
        {
            EventName = eventName;
        }

        public string EventName { get; }

        /// <summary>
        /// The object whose event is watched; the attached object when null.
        /// </summary>
        public object SourceObject { get; set; }

        protected override void OnAttached()
        {
            var source = SourceObject ?? AssociatedObject;
            if (source is UIElement element)
            {
                var routedEvent = EventManager.GetRoutedEvents().FirstOrDefault(e =>
                    e.Name == EventName && e.OwnerType.IsInstanceOfType(element));
                if (routedEvent != null)
                {
                    element.AddHandler(routedEvent, new RoutedEventHandler((s, e) => InvokeActions(e)), true);
                    return;
                }
            }

            var clrEvent = source.GetType().GetEvent(EventName, BindingFlags.Public | BindingFlags.Instance)
                           ?? throw new ArgumentException($"{source.GetType().Name} has no event {EventName}");
            var handler = GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
            clrEvent.AddEventHandler(source, Delegate.CreateDelegate(clrEvent.EventHandlerType, this, handler, false)
                                             ?? throw new ArgumentException($"{EventName} is not an (object, EventArgs) event"));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }
}
