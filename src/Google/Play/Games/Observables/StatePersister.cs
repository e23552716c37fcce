/*
 * Subscribes a callback that awaits save for each published value and ties disposal of that
 * subscription to the token, so cancellation stops saves and ends the subscription. A save that
 * throws is logged as a warning and later values are still saved.
 */
using Google.Play.Games.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// An <see cref="IStatePersister" /> that logs a failed save and goes on with the next value.
    /// </summary>
    public sealed class StatePersister : IStatePersister
    {
        private static readonly Logger _log = Logger.ForEnclosingType();

        public void Run<T>(IAsyncObservable<T> observable, Func<T, Task> save, CancellationToken cancellationToken)
        {
            var subscription = observable.Subscribe(async value =>
            {
                // A value can still be delivered after cancellation but before Dispose runs; this
                // check drops it.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    await save(value);
                }
                catch (Exception ex)
                {
                    _log.Warn($"Saving the state failed: {ex.Message}");
                }
            });
            cancellationToken.Register(subscription.Dispose);
        }
    }
}
