using System;
using System.Collections.Generic;
using System.Reflection;

namespace Valberio.Engine.CAEX.Commands
{
    /// <summary>
    ///     Event source that holds its subscribers weakly, so a subscription alone does not keep the
    ///     subscriber alive. Static handlers are held strongly.
    /// </summary>
    /// <remarks>
    ///     A handler whose target is only referenced by the delegate (e.g. a lambda capturing local
    ///     variables) is collected soon and then silently stops being called.
    /// </remarks>
    /// <typeparam name="TEventArgs">The event arguments type.</typeparam>
    public class WeakEventSource<TEventArgs> where TEventArgs : EventArgs
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        private readonly object _lock = new object();

        /// <summary>
        ///     Adds the handler (each entry of a multicast delegate separately).
        /// </summary>
        /// <param name="handler">The handler; null is ignored.</param>
        public void Subscribe(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
                return;

            lock (_lock)
            {
                _subscriptions.RemoveAll(s => !s.IsAlive);
                foreach (var single in handler.GetInvocationList())
                {
                    _subscriptions.Add(new Subscription((EventHandler<TEventArgs>)single));
                }
            }
        }

        /// <summary>
        ///     Removes the handler (the last matching subscription of each entry of a multicast delegate).
        /// </summary>
        /// <param name="handler">The handler; null is ignored.</param>
        public void Unsubscribe(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
                return;

            lock (_lock)
            {
                foreach (var single in handler.GetInvocationList())
                {
                    var index = _subscriptions.FindLastIndex(s => s.Matches(single));
                    if (index >= 0)
                        _subscriptions.RemoveAt(index);
                }

                _subscriptions.RemoveAll(s => !s.IsAlive);
            }
        }

        /// <summary>
        ///     Calls every living subscriber in subscription order. Subscribers that were collected are dropped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        public void Raise(object sender, TEventArgs args)
        {
            var handlers = new List<EventHandler<TEventArgs>>();
            lock (_lock)
            {
                for (var i = 0; i < _subscriptions.Count; i++)
                {
                    var handler = _subscriptions[i].GetHandler();
                    if (handler == null)
                    {
                        _subscriptions.RemoveAt(i--);
                        continue;
                    }

                    handlers.Add(handler);
                }
            }

            // Handlers are called outside the lock, so they may subscribe or unsubscribe; such
            // changes take effect from the next Raise.
            foreach (var handler in handlers)
            {
                handler(sender, args);
            }
        }

        /// <summary>
        ///     One subscribed handler: a weak target plus its method, or the delegate itself if static.
        /// </summary>
        private sealed class Subscription
        {
            private readonly EventHandler<TEventArgs> _staticHandler;

            private readonly WeakReference<object> _target;

            private readonly MethodInfo _method;

            internal Subscription(EventHandler<TEventArgs> handler)
            {
                _method = handler.GetMethodInfo();
                if (handler.Target == null)
                    _staticHandler = handler;
                else
                    _target = new WeakReference<object>(handler.Target);
            }

            internal bool IsAlive => _staticHandler != null || _target.TryGetTarget(out _);

            internal EventHandler<TEventArgs> GetHandler()
            {
                if (_staticHandler != null)
                    return _staticHandler;

                return _target.TryGetTarget(out var target)
                    ? (EventHandler<TEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TEventArgs>), target, _method)
                    : null;
            }

            internal bool Matches(Delegate handler)
            {
                if (!Equals(_method, handler.GetMethodInfo()))
                    return false;

                if (_staticHandler != null)
                    return handler.Target == null;

                return handler.Target != null && _target.TryGetTarget(out var target) && ReferenceEquals(target, handler.Target);
            }
        }
    }
}
