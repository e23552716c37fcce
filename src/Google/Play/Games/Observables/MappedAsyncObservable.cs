/*
 * Each observer subscribed here is subscribed to the source with the map applied first, so map
 * runs once per value per observer; the handle returned is the source's own, so disposing it ends
 * the source subscription.
 */
using System;
using System.Threading.Tasks;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// The observable that <see cref="AsyncObservableExtensions.Map{TSource, TResult}" /> returns.
    /// </summary>
    internal sealed class MappedAsyncObservable<TSource, TResult> : IAsyncObservable<TResult>
    {
        private readonly IAsyncObservable<TSource> _source;
        private readonly Func<TSource, TResult> _map;

        public MappedAsyncObservable(IAsyncObservable<TSource> source, Func<TSource, TResult> map)
        {
            _source = source;
            _map = map;
        }

        public IDisposable Subscribe(Func<TResult, Task> observer)
        {
            return _source.Subscribe(value => observer(_map(value)));
        }
    }
}
