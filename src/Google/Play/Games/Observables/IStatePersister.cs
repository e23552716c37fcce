using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// Saves the values that an observable publishes.
    /// </summary>
    public interface IStatePersister
    {
        /// <summary>
        /// Calls <paramref name="save" /> with each value that <paramref name="observable" />
        /// publishes, in order, until <paramref name="cancellationToken" /> is cancelled.
        /// </summary>
        void Run<T>(IAsyncObservable<T> observable, Func<T, Task> save, CancellationToken cancellationToken);
    }
}
