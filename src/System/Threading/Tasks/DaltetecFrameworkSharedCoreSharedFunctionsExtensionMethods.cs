/*
 * Passes the exception of a finished task through an IExceptionManager. It goes first through the
 * General policy and then through the Unhandled policy, and it is thrown only if both recommend a
 * rethrow. The ContinueWith overloads run this check as a continuation on the default scheduler.
 */
namespace System.Threading.Tasks
{
    using Daltetec.Framework.Shared.Core.SharedFunctions;

    using System;

    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        public static void HandleExceptions(this Task task, IExceptionManager exceptionManager)
        {
            // A task that is still running makes this throw instead of waiting for it.
            if (!task.IsCompleted)
            {
                throw new InvalidOperationException("Der Task wurde noch nicht beendet.");
            }

            if (task.Exception != null)
            {
                Exception exception = task.Exception;

                Tuple<bool, Exception> result = exceptionManager.RethrowRecommended(exception, ExceptionPolicy.General);

                if (result.Item1)
                {
                    // If the manager returns no replacement, the current exception is kept; the
                    // Unhandled pass sees the exception produced by the General pass.
                    exception = result.Item2 ?? exception;
                    result = exceptionManager.RethrowRecommended(exception, ExceptionPolicy.Unhandled);

                    if (result.Item1)
                    {
                        exception = result.Item2 ?? exception;

                        throw exception;
                    }
                }
            }
        }

        public static Task ContinueWith(this Task task, IExceptionManager exceptionManager)
        {
            return task.ContinueWith(t => t.HandleExceptions(exceptionManager), TaskScheduler.Default);
        }

        public static Task<T> ContinueWith<T>(this Task<T> task, IExceptionManager exceptionManager)
        {
            return task.ContinueWith(t =>
                                         {
                                             t.HandleExceptions(exceptionManager);
                                             // Result is read only after the check passes. For a
                                             // faulted task whose exception was not rethrown,
                                             // reading Result still throws an AggregateException.
                                             return t.Result;
                                         }, TaskScheduler.Default);
        }
    }
}
