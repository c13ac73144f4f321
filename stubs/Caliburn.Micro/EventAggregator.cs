// Stand-in for Caliburn.Micro 3.x EventAggregator: keeps weak references to subscribers and calls
// Handle(T) on each one whose IHandle<T> accepts the published message.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));

            lock (_subscribers)
            {
                if (!_subscribers.Any(s => ReferenceEquals(s.Target, subscriber)))
                    _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public virtual void Unsubscribe(object subscriber)
        {
            lock (_subscribers)
                _subscribers.RemoveAll(s => s.Target == null || ReferenceEquals(s.Target, subscriber));
        }

        public virtual void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            object[] targets;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(s => s.Target == null);
                targets = _subscribers.Select(s => s.Target).Where(t => t != null).ToArray();
            }

            var messageType = message.GetType();
            // A null marshal fails here with NullReferenceException, whereas Caliburn throws
            // ArgumentNullException for it up front.
            marshal(() =>
            {
                foreach (var target in targets)
                {
                    var handlers = target.GetType().GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                                    && i.GetGenericArguments()[0].IsAssignableFrom(messageType));
                    foreach (var handler in handlers)
                    {
                        try
                        {
                            handler.GetMethod(nameof(IHandle<object>.Handle)).Invoke(target, new[] { message });
                        }
                        catch (TargetInvocationException ex) when (ex.InnerException != null)
                        {
                            // The handler's own exception is rethrown unwrapped, unlike Caliburn,
                            // whose reflective call lets TargetInvocationException through.
                            throw ex.InnerException;
                        }
                    }
                }
            });
        }
    }
}
