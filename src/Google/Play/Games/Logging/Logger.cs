using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Google.Play.Games.Logging
{
    /// <summary>
    /// Writes log lines to standard error, each with its level and the name of the class that
    /// made the logger. Standard output stays for the program's own output.
    /// </summary>
    public sealed class Logger
    {
        private readonly string _name;

        private Logger(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Returns a logger named after the class whose code calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger ForEnclosingType()
        {
            return new Logger(new StackFrame(1).GetMethod()?.DeclaringType?.Name ?? "?");
        }

        public void Debug(string message) => Write("DEBUG", message);

        public void Info(string message) => Write("INFO", message);

        public void Warn(string message) => Write("WARN", message);

        private void Write(string level, string message)
        {
            Console.Error.WriteLine($"{level} {_name}: {message}");
        }
    }
}
