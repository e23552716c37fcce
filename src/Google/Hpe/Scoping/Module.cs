using System.Threading;
using System.Threading.Tasks;

namespace Google.Hpe.Scoping
{
    /// <summary>
    /// A module of the program. The program calls <see cref="Start" /> when it reaches the stage
    /// <typeparamref name="TStage" />, and <see cref="Shutdown" /> when it ends.
    /// </summary>
    public abstract class Module<TStage>
    {
        private readonly TaskCompletionSource _started = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource _shutdown = new();

        protected CancellationToken ModuleShutdownToken => _shutdown.Token;

        public void Start()
        {
            _started.TrySetResult();
        }

        public void Shutdown()
        {
            _shutdown.Cancel();
        }

        protected ScopedEntityBuilder<T> WhenActive<T>(Scoped<T> scoped)
        {
            return new ScopedEntityBuilder<T>(_started.Task, scoped, ModuleShutdownToken);
        }
    }
}
