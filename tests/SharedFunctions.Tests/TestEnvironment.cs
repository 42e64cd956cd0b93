using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SharedFunctions.Tests
{
    /// <summary>
    /// The application's part for the tests: a bootstrapper that registers its shutdown on its
    /// thread's dispatcher. Mono's Dispatcher does not raise ShutdownStarted, so Shutdown runs the
    /// registered action after shutting the dispatcher down.
    /// </summary>
    internal class TestBootstrapper : BootstrapperBase
    {
        private Dispatcher _Dispatcher;
        private Action _ShutdownAction;

        public bool Unregistered { get; private set; }

        protected override object RegisterForShutdown(Action shutdownAction)
        {
            _Dispatcher = Dispatcher.CurrentDispatcher;
            _ShutdownAction = shutdownAction;
            EventHandler handler = (s, e) => shutdownAction();
            _Dispatcher.ShutdownStarted += handler;
            return handler;
        }

        protected override void UnregisterForShutdown(object registrationToken)
        {
            _Dispatcher.ShutdownStarted -= (EventHandler)registrationToken;
            Unregistered = true;
        }

        public void Shutdown()
        {
            _Dispatcher.InvokeShutdown();
            _ShutdownAction();
        }
    }

    internal static class TestEnvironment
    {
        private static readonly Lazy<RecordingListener> _Listener = new Lazy<RecordingListener>(() =>
        {
            var listener = new RecordingListener();
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestProgram).Assembly.Location);
            }
            TestThread.Run(() =>
            {
                var bootstrapper = new TestBootstrapper();
                bootstrapper.AddTraceListener(listener);
                bootstrapper.Run(true);
                bootstrapper.Shutdown();
            });
            Assert.True(WaitCleanedUp());
            return listener;
        });

        /// <summary>
        /// Runs one bootstrap before the first test, so that LoggingHelper has its logger and the
        /// "General" log source a listener that records every line; the test program is made the
        /// entry assembly of the test domain first.
        /// </summary>
        public static RecordingListener Log
        {
            get { return _Listener.Value; }
        }

        public static bool WaitCleanedUp()
        {
            for (int i = 0; i < 100; i++)
            {
                if (ServiceLocatorFactory.ValidateIsCleanedUp())
                {
                    return true;
                }
                Thread.Sleep(100);
            }
            return false;
        }
    }

    internal class RecordingListener : TraceListener
    {
        private readonly System.Collections.Generic.List<string> _Lines = new System.Collections.Generic.List<string>();

        public string[] Lines
        {
            get { lock (_Lines) { return _Lines.ToArray(); } }
        }

        public bool WaitFor(Func<string, bool> match)
        {
            return SpinWait.SpinUntil(() => Array.Exists(Lines, l => match(l)), 5000);
        }

        public override void Write(string message)
        {
            WriteLine(message);
        }

        public override void WriteLine(string message)
        {
            lock (_Lines)
            {
                _Lines.Add(message);
            }
        }
    }
}
