using System;
using System.Threading;
using System.Threading.Tasks;

namespace Google.Hpe.Scoping
{
    /// <summary>
    /// Builds a scope whose value is computed from a dependency's value once the module has
    /// started.
    /// </summary>
    public sealed class ScopedEntityBuilder<T>
    {
        private readonly Task _started;
        private readonly Scoped<T> _dependency;
        private readonly CancellationToken _shutdownToken;

        internal ScopedEntityBuilder(Task started, Scoped<T> dependency, CancellationToken shutdownToken)
        {
            _started = started;
            _dependency = dependency;
            _shutdownToken = shutdownToken;
        }

        /// <summary>
        /// The function runs once, after the module is started and the dependency's value is there.
        /// Its result is the scope's value; a throw faults it.
        /// </summary>
        public BuiltScopedEntity<TResult> AsyncProvide<TResult>(Func<T, CancellationToken, Task<TResult>> provide)
        {
            return new BuiltScopedEntity<TResult>(ProvideAsync(provide));
        }

        private async Task<TResult> ProvideAsync<TResult>(Func<T, CancellationToken, Task<TResult>> provide)
        {
            await _started;
            var value = await _dependency.Value;
            return await provide(value, _shutdownToken);
        }
    }
}
