using System;
using System.Collections.Generic;

namespace Sytazo
{
    /// <summary>
    /// 进程内的事件聚合：按名字或按参数类型发布、订阅；处理程序在发布者的线程上执行
    /// </summary>
    public class EventAggregator
    {
        private readonly Dictionary<string, List<EventHandler>> _named = new Dictionary<string, List<EventHandler>>();
        private readonly Dictionary<Type, List<Delegate>> _typed = new Dictionary<Type, List<Delegate>>();
        /// <summary>
        /// One lock guards both maps.
        /// </summary>
        private readonly object _lock = new object();

        public void Subscribe(string eventName, EventHandler handler)
        {
            lock (_lock)
            {
                if (!_named.TryGetValue(eventName, out var handlers))
                {
                    _named[eventName] = handlers = new List<EventHandler>();
                }
                // Duplicate subscriptions are kept, so the handler runs once per Subscribe. With
                // no unsubscribe, subscribers stay referenced for the aggregator's lifetime.
                handlers.Add(handler);
            }
        }

        public void Subscribe<T>(EventHandler<T> handler)
        {
            lock (_lock)
            {
                if (!_typed.TryGetValue(typeof(T), out var handlers))
                {
                    _typed[typeof(T)] = handlers = new List<Delegate>();
                }
                handlers.Add(handler);
            }
        }

        public void Publish(string eventName)
        {
            EventHandler[] handlers;
            lock (_lock)
            {
                // Handlers are copied under the lock and called outside it, so a handler may
                // subscribe during Publish; new subscriptions take effect on the next Publish.
                handlers = _named.TryGetValue(eventName, out var list) ? list.ToArray() : new EventHandler[0];
            }
            foreach (var handler in handlers)
            {
                // An exception from one handler skips the remaining ones and propagates to the
                // publisher.
                handler(this, EventArgs.Empty);
            }
        }

        public void Publish<T>(T args)
        {
            Delegate[] handlers;
            lock (_lock)
            {
                // The lookup uses the static T, so Publish<object> with a string does not reach
                // EventHandler<string> subscribers.
                handlers = _typed.TryGetValue(typeof(T), out var list) ? list.ToArray() : new Delegate[0];
            }
            // Each entry was added under typeof(T) as an EventHandler<T>, so this cast holds.
            foreach (EventHandler<T> handler in handlers)
            {
                handler(this, args);
            }
        }
    }
}
