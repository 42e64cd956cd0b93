/*
 * Tests for the bootstrapper and for logging. CountingModule counts its initializations, and
 * CheckingBootstrapper supplies a one-module catalog and records whether the integrity check saw
 * exactly one initialization and whether the shell step ran. The first test runs the bootstrapper,
 * checks what its locator and container provide, shuts it down twice, then runs again with the
 * "General" trace source removed. The second writes through LoggingHelper and a standalone logger
 * and waits for the formatted lines in the shared test log.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Xunit;

namespace SharedFunctions.Tests
{
    public class CountingModule : IModule
    {
        /// <summary>
        /// Static and shared by all instances, so the bootstrapper test resets it to 0 before
        /// running; Interlocked keeps concurrent increments exact.
        /// </summary>
        public static int Initialized;

        /// <summary>
        /// Building the module fails if the container cannot supply an IServiceLocator for this
        /// constructor.
        /// </summary>
        public CountingModule(IServiceLocator serviceLocator)
        {
            Assert.NotNull(serviceLocator);
        }

        public void Initialize()
        {
            Interlocked.Increment(ref Initialized);
        }
    }

    internal class CheckingBootstrapper : TestBootstrapper
    {
        public bool IntegrityChecked { get; private set; }
        public bool ShellInitialized { get; private set; }

        public ILogger NewLogger()
        {
            // Exposes the protected PrepareLogger, so the logging test can get a logger without
            // running the bootstrapper sequence.
            return PrepareLogger();
        }

        protected override IModuleCatalog CreateModuleCatalog()
        {
            var catalog = new ModuleCatalog();
            catalog.Items.Add(new ModuleInfo("Counting", typeof(CountingModule).AssemblyQualifiedName));
            return catalog;
        }

        protected override void IntegrityCheck()
        {
            // True only for exactly one initialization, so a module loaded twice or not at all
            // leaves the flag false.
            IntegrityChecked = CountingModule.Initialized == 1;
        }

        protected override void InitializeShell()
        {
            ShellInitialized = true;
        }
    }

    public class BootstrapperTests
    {
        public BootstrapperTests()
        {
            Assert.NotNull(TestEnvironment.Log);
        }

        [Fact]
        public void RunSetsUpTheAmbientScopeAndShutdownTearsItDown()
        {
            TestThread.Run(() =>
            {
                CountingModule.Initialized = 0;
                var listener = new RecordingListener();
                var bootstrapper = new CheckingBootstrapper();
                var loggerCreated = false;
                bootstrapper.LoggerCreated += (s, e) => loggerCreated = true;
                bootstrapper.AddTraceListener(listener);
                bootstrapper.Run(true);

                var locator = bootstrapper.ServiceLocator;
                var container = locator.GetInstance<IUnityContainer>();
                Assert.Same(locator, ServiceLocatorFactory.CurrentServiceLocator);
                Assert.Same(locator, EnterpriseLibraryContainer.Current);
                Assert.NotNull(container.Configure<UnityBootstrapperExtension>());
                Assert.NotNull(container.Configure<EnterpriseLibraryCoreExtension>());
                Assert.Equal("Allgemeines", locator.GetInstance<ILocalizedResourceProvider>().GetString("Caption_General", typeof(ExceptionStringTable).FullName));
                Assert.Equal("LoggerImpl", locator.GetInstance<ILogger>().GetType().Name);
                // ILogger resolves to a single shared instance.
                Assert.Same(locator.GetInstance<ILogger>(), locator.GetInstance<ILogger>());
                Assert.Same(LoggingHelper.LoggerFacade, locator.GetInstance<ILoggerFacade>());
                Assert.IsType<AdvancedModuleInitializer>(locator.GetInstance<IModuleInitializer>());
                Assert.IsType<ModuleManager>(locator.GetInstance<IModuleManager>());
                Assert.IsType<ModuleCatalog>(locator.GetInstance<IModuleCatalog>());
                Assert.Same(locator.GetInstance<RegionAdapterMappings>(), locator.GetInstance<RegionAdapterMappings>());
                Assert.IsType<EventAggregator>(locator.GetInstance<IEventAggregator>());
                Assert.IsType<RegionBehaviorFactory>(locator.GetInstance<IRegionBehaviorFactory>());
                Assert.True(loggerCreated);
                Assert.True(bootstrapper.IntegrityChecked);
                // After Run(true) the shell step is expected not to have run.
                Assert.False(bootstrapper.ShellInitialized);
                Assert.True(listener.WaitFor(l => l.Contains("Loading Module CountingModule")));
                Assert.True(listener.WaitFor(l => l.EndsWith("Bootstrapper Sequence Completed")));
                // ExtendedFlatten on a resolution failure gives back its inner exception.
                Assert.IsType<InvalidOperationException>(new ResolutionFailedException(typeof(object), null, new InvalidOperationException()).ExtendedFlatten());
                // A second bootstrapper cannot run while the first is still active.
                Assert.Throws<InvalidOperationException>(() => new TestBootstrapper().Run(true));

                bootstrapper.Shutdown();
                Assert.True(bootstrapper.Unregistered);
                Assert.Null(EnterpriseLibraryContainer.Current);
                // A second Shutdown is expected to be harmless.
                bootstrapper.Shutdown();
            });
            Assert.True(TestEnvironment.WaitCleanedUp());

            // The "General" source is removed for one run and restored in finally, so a failure
            // here does not leave the shared logger without it for other tests.
            var sources = Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Writer.TraceSources;
            var general = sources["General"];
            sources.Remove("General");
            try
            {
                TestThread.Run(() =>
                {
                    var withoutGeneral = new TestBootstrapper();
                    withoutGeneral.AddTraceListener(new RecordingListener());
                    withoutGeneral.Run(true);
                    withoutGeneral.Shutdown();
                });
            }
            finally
            {
                sources.Add("General", general);
            }
            Assert.True(TestEnvironment.WaitCleanedUp());
        }

        [Fact]
        public void LogLinesReachTheListenersWithTheThreadId()
        {
            var log = TestEnvironment.Log;
            var id = Thread.CurrentThread.ManagedThreadId;
            LoggingHelper.Write(TraceEventType.Information, "information {0}", 1);
            LoggingHelper.Write("verbose {0}", 2);
            LoggingHelper.LoggerFacade.Log("debug", Category.Debug, Priority.Low);
            LoggingHelper.LoggerFacade.Log("exception", Category.Exception, Priority.High);
            LoggingHelper.LoggerFacade.Log("info", Category.Info, Priority.Medium);
            LoggingHelper.LoggerFacade.Log("warn", Category.Warn, Priority.None);
            Exception failure;
            try
            {
                throw new InvalidOperationException("outer", new ArgumentException("inner"));
            }
            catch (Exception e)
            {
                failure = e;
            }
            LoggingHelper.Write(TraceEventType.Error, failure);

            // Each line ends with the level, the managed thread id and the text; facade lines also
            // carry the priority, with Debug mapped to Verbose, Exception to Critical, Info to
            // Information and Warn to Warning.
            Assert.True(log.WaitFor(l => l.EndsWith("Information: " + id + " information 1")));
            Assert.True(log.WaitFor(l => l.EndsWith("Verbose: " + id + " verbose 2")));
            Assert.True(log.WaitFor(l => l.EndsWith("Verbose: " + id + " Low: debug")));
            Assert.True(log.WaitFor(l => l.EndsWith("Critical: " + id + " High: exception")));
            Assert.True(log.WaitFor(l => l.EndsWith("Information: " + id + " Medium: info")));
            Assert.True(log.WaitFor(l => l.EndsWith("Warning: " + id + " None: warn")));
            Assert.True(log.WaitFor(l => l.Contains("Error: " + id + " FehlerTyp:    System.InvalidOperationException")
                && l.Contains(">Beschreibung: outer") && l.Contains(">StackTrace:") && l.Contains(">>Innerer FehlerTyp:    System.ArgumentException")
                && l.Contains(">>Beschreibung: inner")));
            // A category outside the known values, such as 99, throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => LoggingHelper.LoggerFacade.Log("unknown", (Category)99, Priority.None));

            ILogger logger = null;
            TestThread.Run(() => logger = new CheckingBootstrapper().NewLogger());
            logger.Write(TraceEventType.Warning, "queued {0}", "line");
            // The line from the standalone logger is expected without a thread id between the
            // level and the text.
            Assert.True(log.WaitFor(l => l.EndsWith("Warning: queued line")));
            ((IDisposable)logger).Dispose();
        }
    }
}
