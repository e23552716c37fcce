using Google.Play.Games.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// One observer of a <see cref="MutableProtoObservable{T}" />. It hands the observer one value
    /// at a time, in order; an observer that throws is logged and still gets later values.
    /// </summary>
    internal sealed class Subscription<T> : IDisposable
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        private readonly Func<T, Task> _observer;
        private readonly Action<Subscription<T>> _unsubscribe;
        private readonly Queue<T> _pending = new();
        private bool _delivering;

        public Subscription(Func<T, Task> observer, Action<Subscription<T>> unsubscribe)
        {
            _observer = observer;
            _unsubscribe = unsubscribe;
        }

        /// <summary>
        /// Queues <paramref name="value" />. Returns true when the subscription was idle, and the
        /// caller must then call <see cref="DeliverAsync" />.
        /// </summary>
        public bool Enqueue(T value)
        {
            lock (_pending)
            {
                _pending.Enqueue(value);
                if (_delivering)
                {
                    return false;
                }
                _delivering = true;
                return true;
            }
        }

        /// <summary>
        /// Hands the queued values to the observer, starting on the calling thread.
        /// </summary>
        public async Task DeliverAsync()
        {
            while (true)
            {
                T value;
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        _delivering = false;
                        return;
                    }
                    value = _pending.Dequeue();
                }

                try
                {
                    await _observer(value);
                }
                catch (Exception ex)
                {
                    _log.Warn($"Observer failed: {ex.Message}");
                }
            }
        }

        public void Dispose()
        {
            _unsubscribe(this);
        }
    }
}
