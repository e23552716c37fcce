using Google.Protobuf;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// An observable protobuf message that its holder replaces with <see cref="Commit" />.
    /// Subscribers get nothing before <see cref="StartPublishing" /> or the first commit; after
    /// that, a new subscriber gets the current value at once, and every subscriber gets each
    /// committed value in order.
    /// </summary>
    public sealed class MutableProtoObservable<T> : IAsyncObservable<T> where T : IMessage<T>
    {
        private readonly object _gate = new();
        private readonly List<Subscription<T>> _subscriptions = new();
        private T _value;
        private bool _publishing;

        public MutableProtoObservable(T initialValue)
        {
            _value = initialValue;
        }

        /// <summary>
        /// Publishes the current value.
        /// </summary>
        public void StartPublishing()
        {
            Commit(_value);
        }

        /// <summary>
        /// Makes <paramref name="value" /> the current value and publishes it.
        /// </summary>
        public void Commit(T value)
        {
            List<Subscription<T>> started = new();
            lock (_gate)
            {
                _value = value;
                _publishing = true;
                foreach (var subscription in _subscriptions)
                {
                    if (subscription.Enqueue(value))
                    {
                        started.Add(subscription);
                    }
                }
            }

            started.ForEach(subscription => _ = subscription.DeliverAsync());
        }

        public IDisposable Subscribe(Func<T, Task> observer)
        {
            var subscription = new Subscription<T>(observer, Unsubscribe);
            bool start;
            lock (_gate)
            {
                _subscriptions.Add(subscription);
                start = _publishing && subscription.Enqueue(_value);
            }

            if (start)
            {
                _ = subscription.DeliverAsync();
            }
            return subscription;
        }

        private void Unsubscribe(Subscription<T> subscription)
        {
            lock (_gate)
            {
                _subscriptions.Remove(subscription);
            }
        }
    }
}
