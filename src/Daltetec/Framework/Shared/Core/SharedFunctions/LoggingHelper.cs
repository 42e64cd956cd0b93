/*
 * Sends log messages to an ILogger that is fetched once from the current service locator, and puts
 * the managed thread id in front of each message. A nested wrapper offers the same path as a
 * Composite ILoggerFacade and maps its categories to TraceEventType. An exception is turned into
 * multi-line text by walking its InnerException chain recursively, with one more '>' in the prefix
 * at each level. The result is then logged as a single message.
 */
using Microsoft.Practices.Composite.Logging;
using System;
using System.Diagnostics;
using System.Text;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class LoggingHelper
    {
        /// <summary>
        /// Lazy creates the wrapper on the first access of LoggerFacade; every caller then gets
        /// that same instance.
        /// </summary>
        static Lazy<LoggerFacadeWrapper> _LoggerFacade = new Lazy<LoggerFacadeWrapper>();
        public static ILoggerFacade LoggerFacade { get { return _LoggerFacade.Value; } }

        private class LoggerFacadeWrapper : Microsoft.Practices.Composite.Logging.ILoggerFacade
        {
            public void Log(string message, Category category, Priority priority)
            {
                // The priority name goes in front first, so priority High with message "x" becomes
                // "High: x". Write then adds the thread id, giving for example "7 High: x".
                LoggingHelper.Write(GetTraceEventType(category), priority.ToString() + ": " + message);
            }

            private static TraceEventType GetTraceEventType(Category category)
            {
                switch (category)
                {
                    case Category.Debug:
                        return TraceEventType.Verbose;
                    case Category.Exception:
                        return TraceEventType.Critical;
                    case Category.Info:
                        return TraceEventType.Information;
                    case Category.Warn:
                        return TraceEventType.Warning;
                    // A category other than the four handled above throws instead of being logged
                    // at a guessed level.
                    default:
                        throw new InvalidOperationException(string.Format("Unbekannter Wert {0} für {1}", category, typeof(Category).FullName));
                }
            }

        }



        static ILogger _Logger;

        static private ILogger Logger
        {
            get
            {
                // The logger is resolved on the first write, so the service locator must be set up
                // before any logging happens; the instance is then cached in the static field.
                if (_Logger == null)
                    _Logger = ServiceLocatorFactory.CurrentServiceLocator.GetInstance<ILogger>();

                return _Logger;
            }
        }

        public static void Write(TraceEventType severity, string msg, params object[] parameters)
        {
            // On managed thread 7, "Loading Module X" is passed on as "7 Loading Module X"; the
            // parameters go to the logger unchanged.
            msg = System.Threading.Thread.CurrentThread.ManagedThreadId.ToString() + " " + msg;
            Logger.Write(severity, msg, parameters);
        }

        public static void Write(string msg, params object[] parameters)
        {
            Write(TraceEventType.Verbose, msg, parameters);
        }

        public static void Write(TraceEventType severity, Exception e)
        {
            StringBuilder sb = new StringBuilder();
            GetExceptionString(severity, sb, null, e);
            LoggingHelper.Write(severity, sb.ToString());
        }


        private static void GetExceptionString(TraceEventType severity, StringBuilder sb, string indentation, Exception e)
        {
            // Only the outermost call, with null or empty indentation, writes the plain type
            // header and starts the prefix at ">"; nested calls write the inner-type header with
            // the prefix they were given.
            if (String.IsNullOrEmpty(indentation))
            {
                sb.AppendLine(indentation + @"FehlerTyp:    " + e.GetType().ToString());
                indentation = ">";
            }
            else
            {
                sb.AppendLine(indentation + @"Innerer FehlerTyp:    " + e.GetType().ToString());
            }
            sb.AppendLine(indentation + @"Beschreibung: " + e.Message);
            GetStackTraceString(sb, indentation, e.StackTrace);

            if (e.InnerException != null)
            {
                // Each inner level adds one more '>', so the first inner exception is prefixed
                // ">>" and the next one ">>>".
                GetExceptionString(severity, sb, ">" + indentation, e.InnerException);
            }
        }

        private static void GetStackTraceString(StringBuilder sb, string indentation, string trace)
        {
            if (!trace.IsNullOrEmpty())
            {
                sb.AppendLine(indentation + @"StackTrace:");
                // RemoveEmptyEntries drops blank trace lines, and each remaining line gets the
                // current level's prefix.
                foreach (string line in trace.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                {
                    sb.Append(indentation);
                    sb.Append(line);
                    sb.Append(Environment.NewLine);
                }
            }
        }
    }
}
