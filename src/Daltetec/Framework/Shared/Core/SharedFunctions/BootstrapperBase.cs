/*
 * Drives application startup on top of the composite-application Bootstrapper. Run creates an
 * ambient ServiceScope, points Enterprise Library at it and wires the Unity container. It then
 * registers resource, logging, module and region services, initializes modules, runs
 * IntegrityCheck and optionally builds a shell. Subclasses supply the shutdown hook, and the
 * constructor registers ExecuteShutdown with it so that the scope Run created is disposed at
 * shutdown. Most virtual steps resolve from ServiceLocator, so they work only during or after Run
 * and before shutdown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public abstract class BootstrapperBase : Bootstrapper
    {
        /// <summary>
        /// Token returned by RegisterForShutdown; while it is null, ExecuteShutdown does nothing.
        /// </summary>
        private object _RegistrationToken;
        public event EventHandler LoggerCreated;
        /// <summary>
        /// Listeners queued by AddTraceListener; Run attaches them once, to the "General" trace
        /// source.
        /// </summary>
        private List<TraceListener> _AdditionalTraceListeners = new List<TraceListener>();
        protected abstract object RegisterForShutdown(Action shutdownAction);
        protected abstract void UnregisterForShutdown(object registrationToken);
        private ServiceScope _ServiceScope;
        /// <summary>
        /// Null before Run has created the scope and again after ExecuteShutdown has disposed it.
        /// </summary>
        public IServiceLocator ServiceLocator
        {
            get { return _ServiceScope?.ServiceLocator; }
        }

        protected BootstrapperBase() : base()
        {
            // This abstract member is called from the base constructor, so the subclass override
            // runs before the subclass constructor body and must not rely on state set there.
            _RegistrationToken = RegisterForShutdown(ExecuteShutdown);
        }


        /// <summary>
        /// The token is cleared before disposing, so a second call is a no-op and the scope is
        /// disposed at most once.
        /// </summary>
        protected void ExecuteShutdown()
        {
            if (_RegistrationToken != null)
            {
                UnregisterForShutdown(_RegistrationToken);
                _RegistrationToken = null;
                if (ServiceLocator != null)
                {
                    // Detaches Enterprise Library from the container Run gave it, then disposes
                    // the scope, after which ServiceLocator returns null.
                    Action dispose = () =>
                        {
                            EnterpriseLibraryContainer.Current = null;
                            _ServiceScope.Dispose();
                            _ServiceScope = null;
                        };
                    // If shutdown is triggered off the dispatcher thread, disposal is marshalled
                    // synchronously onto that thread; otherwise it runs inline.
                    var dispatcher = ServiceLocator.GetDispatcher();
                    if (dispatcher != null && !dispatcher.CheckAccess())
                    {
                        dispatcher.Invoke(dispose);
                    }
                    else
                    {
                        dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Führt nach erfolgreicher Konfiguration die Prüfung des Setups aus. Hier kann also auf alle Modules
        /// zugegriffen werden.
        /// </summary>
        protected virtual void IntegrityCheck()
        {

        }

        /// <summary>
        /// Returning null makes Run skip InitializeShell; override to create a shell.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            return null;
        }

        /// <summary>
        /// Erstellt den Logger
        /// </summary>
        /// <returns></returns>
        protected sealed override ILoggerFacade CreateLogger()
        {
            // Sealed, so subclasses cannot replace the shared LoggingHelper facade, which Run also
            // registers as ILoggerFacade.
            return LoggingHelper.LoggerFacade;
        }

        protected virtual EnterpriseLibraryCoreExtension CreateCoreExtension()
        {
            // Resolved from the scope, so it works only once Run has created it; Run adds the
            // result to the Unity container.
            return ServiceLocator.GetInstance<EnterpriseLibraryCoreExtension>();
        }

        /// <summary>
        /// Erzeugt und konfiguriert einen <see cref="ILogger"/>.
        /// </summary>
        /// <returns>ILogger Instanz.</returns>
        protected virtual ILogger PrepareLogger()
        {
            return new LoggerImpl();
        }

        /// <summary>
        /// Erstellt den <see cref="LocalizedResourceProvider"/>
        /// </summary>
        protected virtual void CreateResourceProvider()
        {
            // Container-controlled, so one provider lives as long as the container;
            // ConfigureResourceProvider and RegisterResource resolve it, so this step runs first.
            ServiceLocator.RegisterInstance<ILocalizedResourceProvider>(new ResourceFileProvider(), ContainerExtensions.LifetimePolicy.ContainerControlled);
        }

        protected virtual void ConfigureResourceProvider()
        {
            RegisterResource(typeof(ExceptionStringTable));
        }

        protected virtual void RegisterResource(Type resourceType)
        {
            // Needs an ILocalizedResourceProvider to be registered already, which
            // CreateResourceProvider does by default.
            ServiceLocator.GetInstance<ILocalizedResourceProvider>().RegisterResources(resourceType);
        }

        protected override void RegisterFrameworkExceptionTypes()
        {
            base.RegisterFrameworkExceptionTypes();
            // Adds Unity's resolution failure to the framework exception types registered by the
            // base.
            ExceptionExtensions.RegisterFrameworkExceptionType(typeof(ResolutionFailedException));
        }

        protected virtual void RegisterVersion()
        {
        }

        public void AddTraceListener(TraceListener listener)
        {
            // Takes effect only if called before Run reaches the listener-attachment step.
            _AdditionalTraceListeners.Add(listener);
        }

        public override void Run(Boolean runWithDefaultConfiguration)
        {
            // Refuses to run if an ambient locator already exists, because ExecuteShutdown
            // disposes the scope and must own it.
            if (ServiceLocatorFactory.CurrentServiceLocator != null)
                throw new InvalidOperationException("Der Bootstrapper muss derjenige sein, der den ambient container erzeugt, denn er disposed ihn auch.");

            // Creating the scope is expected to install the ambient locator; the next check
            // confirms that it did.
            _ServiceScope = new ServiceScope();

            if (ServiceLocatorFactory.CurrentServiceLocator == null)
                throw new InvalidOperationException("Der Bootstrapper muss derjenige sein, der den ambient container erzeugt, denn er disposed ihn auch.");
            // Enterprise Library is pointed at the same ambient locator, so its services resolve
            // from this scope.
            EnterpriseLibraryContainer.Current = Microsoft.Practices.ServiceLocation.ServiceLocator.Current;
            var unityContainer = ServiceLocator.GetInstance<IUnityContainer>();
            unityContainer.AddNewExtension<UnityBootstrapperExtension>();
            unityContainer.AddExtension(CreateCoreExtension());
            // The resource provider is created and configured before any logger exists.
            CreateResourceProvider();
            ConfigureResourceProvider();
            ServiceLocator.RegisterInstance<ILogger>(
                PrepareLogger(),
                ContainerExtensions.LifetimePolicy.ContainerControlled);

            // LogWriter anlegen, um früh Logging-Information zu erhalten
            Logger = CreateLogger();
            ServiceLocator.RegisterInstance<ILoggerFacade>(
                Logger,
                ContainerExtensions.LifetimePolicy.ContainerControlled);

            // If no "General" source is configured, the listeners are not attached. Listeners added
            // after this point are never attached.
            Microsoft.Practices.EnterpriseLibrary.Logging.Logger.Writer.TraceSources.TryGetValue("General", out var logSource);
            _AdditionalTraceListeners.AllExecute(listener => logSource?.Listeners.Add(listener));

            LoggingHelper.Write(TraceEventType.Verbose, "Logger created.");
            // Raised once logging is wired and before the module catalog, module manager or region
            // services are registered.
            LoggerCreated.SafeInvoke(this, EventArgs.Empty);

            LoggingHelper.Write(TraceEventType.Verbose, "Registering FrameworkExceptionTypes");
            RegisterFrameworkExceptionTypes();
            LoggingHelper.Write(TraceEventType.Verbose, "Registering Version");
            RegisterVersion();
            LoggingHelper.Write(TraceEventType.Verbose, "Creating ModuleCatalog");
            // A null catalog aborts startup before any module service is registered.
            ModuleCatalog = CreateModuleCatalog();
            if (ModuleCatalog == null)
            {
                throw new InvalidOperationException("NullModuleCatalogException");
            }

            ServiceLocator.RegisterInstance<IModuleCatalog>(ModuleCatalog, ContainerExtensions.LifetimePolicy.ContainerControlled);
            // Registered as types, so Unity builds the initializer and manager on first resolve,
            // as one instance each for the container.
            ServiceLocator.RegisterType<IModuleInitializer, AdvancedModuleInitializer>(ContainerExtensions.LifetimePolicy.ContainerControlled);
            ServiceLocator.RegisterType<IModuleManager, ModuleManager>(ContainerExtensions.LifetimePolicy.ContainerControlled);

            LoggingHelper.Write(TraceEventType.Verbose, "Configuring ModuleCatalog");
            ConfigureModuleCatalog();
            // When false, the event aggregator, region behavior factory and region adapter
            // mappings are not registered here and are left to the subclass.
            if (runWithDefaultConfiguration)
            {
                // These types are registered first so the configuration steps below can resolve
                // them; the instances those steps return are then registered too.
                ServiceLocator.RegisterType<RegionAdapterMappings, RegionAdapterMappings>(ContainerExtensions.LifetimePolicy.ContainerControlled);
                ServiceLocator.RegisterType<IEventAggregator, EventAggregator>(ContainerExtensions.LifetimePolicy.ContainerControlled);
                ServiceLocator.RegisterType<IRegionBehaviorFactory, RegionBehaviorFactory>(ContainerExtensions.LifetimePolicy.ContainerControlled);

                LoggingHelper.Write(TraceEventType.Verbose, "Configuring RegionAdapterMappings");
                var regionAdapterMappings = ConfigureRegionAdapterMappings();
                ServiceLocator.RegisterInstance(regionAdapterMappings, ContainerExtensions.LifetimePolicy.ContainerControlled);

                LoggingHelper.Write(TraceEventType.Verbose, "Configuring DefaultRegionBehaviors");
                var defaultRegionBehaviors = ConfigureDefaultRegionBehaviors();
                ServiceLocator.RegisterInstance(defaultRegionBehaviors, ContainerExtensions.LifetimePolicy.ContainerControlled);
            }

            ConfigureServiceLocator();

            LoggingHelper.Write(TraceEventType.Verbose, "Initializing Modules");
            InitializeModules();
            LoggingHelper.Write(TraceEventType.Verbose, "Performing IntegrityCheck");
            // Runs only after every module has been initialized, so overrides can inspect all
            // modules; the shell is created afterwards.
            IntegrityCheck();
            LoggingHelper.Write(TraceEventType.Verbose, "Performed CreateShell");
            Shell = CreateShell();
            if (Shell != null)
            {
                LoggingHelper.Write(TraceEventType.Verbose, "Initializing Shell");
                InitializeShell();
            }

            LoggingHelper.Write(TraceEventType.Verbose, "Bootstrapper Sequence Completed");
        }
    }
}
