using System.Threading;
using System.Threading.Tasks;

namespace Google.Hpe.Scoping
{
    /// <summary>
    /// A value that becomes available while its scope is active.
    /// </summary>
    public class Scoped<T>
    {
        public Scoped(Task<T> value)
        {
            Value = value;
        }

        /// <summary>
        /// A scope that never becomes active: its value is a cancelled task.
        /// </summary>
        public static Scoped<T> Invalidated { get; } = new(Task.FromCanceled<T>(new CancellationToken(true)));

        public Task<T> Value { get; }
    }
}
