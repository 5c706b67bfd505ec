/*
 * Implements ILogger on the console, and every level method ends in Write, which prints a single
 * line. The Format variants run string.Format before writing, so a format whose placeholders
 * outnumber its args throws in the caller's logging call.
 */
using System;

namespace Lorsavo.MagicLens.Core.Logger
{
    /// <summary>
    /// Writes each message to the console with its level and the name of the class that logs it.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly string name;

        public Logger(string name)
        {
            this.name = name;
        }

        public string Name { get { return name; } }

        public void Debug(string message)
        {
            Write("DEBUG", message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Write("DEBUG", string.Format(format, args));
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void InfoFormat(string format, params object[] args)
        {
            Write("INFO", string.Format(format, args));
        }

        public void Warn(string message)
        {
            Write("WARN", message);
        }

        public void WarnFormat(string format, params object[] args)
        {
            Write("WARN", string.Format(format, args));
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(string message, Exception exception)
        {
            // The exception goes on its own line through its ToString, which includes its type,
            // message and stack trace.
            Write("ERROR", message + Environment.NewLine + exception);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args));
        }

        private void Write(string level, string message)
        {
            // For example, Logger("LocalizationManager").Info("Set language: de") prints "[INFO]
            // LocalizationManager: Set language: de".
            Console.WriteLine("[{0}] {1}: {2}", level, name, message);
        }
    }
}
