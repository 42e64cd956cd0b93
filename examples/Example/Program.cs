using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.ServiceLocation;

namespace Example
{
    /// <summary>
    /// The application's part: registers the shutdown on the main thread's dispatcher.
    /// </summary>
    internal class ExampleBootstrapper : BootstrapperBase
    {
        public Action ShutdownAction { get; private set; }

        protected override object RegisterForShutdown(Action shutdownAction)
        {
            ShutdownAction = shutdownAction;
            EventHandler handler = (s, e) => shutdownAction();
            Dispatcher.CurrentDispatcher.ShutdownStarted += handler;
            return handler;
        }

        protected override void UnregisterForShutdown(object registrationToken)
        {
            Dispatcher.CurrentDispatcher.ShutdownStarted -= (EventHandler)registrationToken;
        }
    }

    internal static class Program
    {
        private static void Main()
        {
            var teardown = Run();
            Console.WriteLine("Teardown finished: " + teardown.Wait(10000));
            // Checked on a thread of its own, polling until the teardown thread has finished: Mono
            // scans stacks conservatively, and this thread's stack may still hold what Run used.
            var cleanedUp = false;
            var checker = new Thread(() => cleanedUp = SpinWait.SpinUntil(ServiceLocatorFactory.ValidateIsCleanedUp, 5000));
            checker.Start();
            checker.Join();
            Console.WriteLine("Cleaned up: " + cleanedUp);
        }

        private static ManualResetEventSlim Run()
        {
            var bootstrapper = new ExampleBootstrapper();
            bootstrapper.AddTraceListener(new ConsoleTraceListener());
            bootstrapper.Run(true);
            bootstrapper.ServiceLocator.WriteLog(TraceEventType.Information, "Hello from the example.");

            // The child scope belongs to a worker thread, which has no dispatcher to marshal onto.
            var childDisposed = new ManualResetEventSlim();
            var parent = bootstrapper.ServiceLocator;
            var worker = new Thread(() =>
            {
                var child = new ServiceScope(parent, "Child");
                child.ServiceLocator.GetInstance<SetupTeardownManager>().Disposed += (s, e) => childDisposed.Set();
                child.Dispose();
            });
            worker.Start();
            worker.Join();
            childDisposed.Wait(10000);

            var teardown = new ManualResetEventSlim();
            bootstrapper.ServiceLocator.GetInstance<SetupTeardownManager>().Disposed += (s, e) => teardown.Set();
            Dispatcher.CurrentDispatcher.InvokeShutdown();
            // Mono's Dispatcher does not raise ShutdownStarted; where it was raised, this second
            // call does nothing.
            bootstrapper.ShutdownAction();
            return teardown;
        }
    }
}
