using System;

namespace Google.Play.Games.Observables
{
    /// <summary>
    /// Operators on <see cref="IAsyncObservable{T}" />.
    /// </summary>
    public static class AsyncObservableExtensions
    {
        /// <summary>
        /// Returns an observable that hands each value of <paramref name="source" /> through
        /// <paramref name="map" />.
        /// </summary>
        public static IAsyncObservable<TResult> Map<TSource, TResult>(this IAsyncObservable<TSource> source,
            Func<TSource, TResult> map)
        {
            return new MappedAsyncObservable<TSource, TResult>(source, map);
        }
    }
}
