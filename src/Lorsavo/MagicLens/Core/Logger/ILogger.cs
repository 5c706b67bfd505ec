/*
 * The logging calls the code uses: four levels, each with a plain and a string.Format form, plus
 * an Error that also takes an exception.
 */
using System;

namespace Lorsavo.MagicLens.Core.Logger
{
    public interface ILogger
    {
        void Debug(string message);
        void DebugFormat(string format, params object[] args);
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception exception);
        void ErrorFormat(string format, params object[] args);
    }
}
