using System.Threading;

namespace Google.Hpe.Utils
{
    /// <summary>
    /// A boolean that is read and replaced in one atomic step. Its default value is false.
    /// </summary>
    public struct AtomicBoolean
    {
        private int _value;

        /// <summary>
        /// Stores <paramref name="value" /> and returns the value it replaced.
        /// </summary>
        public bool GetAndSet(bool value)
        {
            return Interlocked.Exchange(ref _value, value ? 1 : 0) == 1;
        }
    }
}
