using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace SharedFunctions.Tests
{
    /// <summary>
    /// Runs a test body on a thread of its own, so the locators and dispatchers it makes belong to
    /// that thread and are gone with it.
    /// </summary>
    internal static class TestThread
    {
        public static void Run(Action body)
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    body();
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                ExceptionDispatchInfo.Capture(failure).Throw();
            }
        }
    }
}
