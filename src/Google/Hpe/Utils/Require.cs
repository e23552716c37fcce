using System;

namespace Google.Hpe.Utils
{
    /// <summary>
    /// Checks on arguments.
    /// </summary>
    public static class Require
    {
        /// <summary>
        /// Returns <paramref name="value" />, or throws when it is null.
        /// </summary>
        public static T NotNull<T>(T? value) where T : class
        {
            return value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}
