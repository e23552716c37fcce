using System;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// A source of values that hands each value to its subscribed asynchronous observers.
    /// </summary>
    public interface IAsyncObservable<out T>
    {
        /// <summary>
        /// Subscribes <paramref name="observer" />. Disposing the result ends the subscription.
        /// </summary>
        IDisposable Subscribe(Func<T, Task> observer);
    }
}
