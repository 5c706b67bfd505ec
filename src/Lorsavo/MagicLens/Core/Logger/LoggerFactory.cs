/*
 * Makes Logger instances named after a type; GetLoggerForClass finds that type by looking at the
 * call stack, which suits static field initializers such as LocalizationManager's Log.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lorsavo.MagicLens.Core.Logger
{
    public static class LoggerFactory
    {
        /// <summary>
        /// Gives a logger named after the class whose code calls this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetLoggerForClass()
        {
            // Frame 1 is the caller's method; NoInlining keeps this method as a frame of its own,
            // so the index stays right.
            var method = new StackFrame(1, false).GetMethod();
            var type = method != null ? method.DeclaringType : null;
            // Nested types whose names start with '<', which C# uses for the classes behind
            // lambdas and iterators, are climbed out of to the class that declares them.
            while (type != null && type.DeclaringType != null && type.Name.StartsWith("<"))
            {
                type = type.DeclaringType;
            }
            return GetLogger(type);
        }

        public static ILogger GetLogger<T>()
        {
            return GetLogger(typeof(T));
        }

        public static ILogger GetLogger(Type type)
        {
            return new Logger(type != null ? type.Name : "Unknown");
        }
    }
}
