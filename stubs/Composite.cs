// Stand-in for the called part of Prism 2 (Microsoft.Practices.Composite.*): framework exception
// types, logging facade, module catalog, initializer and manager, the bootstrapper steps, region
// and event types, and the Unity bootstrapper extension. Written from the library's callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Microsoft.Practices.Composite.Logging;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Regions;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Composite
{
    public static class ExceptionExtensions
    {
        private static readonly List<Type> _FrameworkExceptionTypes = new List<Type>();

        public static void RegisterFrameworkExceptionType(Type frameworkExceptionType)
        {
            lock (_FrameworkExceptionTypes)
            {
                if (!_FrameworkExceptionTypes.Contains(frameworkExceptionType))
                {
                    _FrameworkExceptionTypes.Add(frameworkExceptionType);
                }
            }
        }

        public static bool IsFrameworkExceptionRegistered(this Type exceptionType)
        {
            lock (_FrameworkExceptionTypes)
            {
                return _FrameworkExceptionTypes.Contains(exceptionType);
            }
        }
    }

    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}

namespace Microsoft.Practices.Composite.Logging
{
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    public interface ILoggerFacade
    {
        void Log(string message, Category category, Priority priority);
    }
}

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleCatalogItem
    {
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    [Serializable]
    public class ModuleInfo : IModuleCatalogItem
    {
        public ModuleInfo(string name, string type, params string[] dependsOn)
        {
            ModuleName = name;
            ModuleType = type;
            DependsOn = new Collection<string>(dependsOn.ToList());
        }

        public string ModuleName { get; set; }
        public string ModuleType { get; set; }
        public Collection<string> DependsOn { get; set; }
        public InitializationMode InitializationMode { get; set; }
        public string Ref { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
        void Load();
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private bool _IsLoaded;

        public ModuleCatalog()
        {
            Items = new Collection<IModuleCatalogItem>();
        }

        public Collection<IModuleCatalogItem> Items { get; private set; }

        public IEnumerable<ModuleInfo> Modules
        {
            get { return Items.OfType<ModuleInfo>(); }
        }

        public void Load()
        {
            if (!_IsLoaded)
            {
                _IsLoaded = true;
                InnerLoad();
            }
        }

        protected virtual void InnerLoad()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; }
        public bool OnDemand { get; set; }
        public bool StartupLoaded
        {
            get { return !OnDemand; }
            set { OnDemand = !value; }
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(string moduleName)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }

    public interface IModuleInitializer
    {
        void Initialize(ModuleInfo moduleInfo);
    }

    public class ModuleInitializer : IModuleInitializer
    {
        private readonly IServiceLocator _ServiceLocator;

        /// <summary>
        /// The logger argument is ignored in this stub, and initialization failures propagate
        /// unchanged, unlike Prism, whose initializer logs them and rethrows them as its own module
        /// initialization exception.
        /// </summary>
        public ModuleInitializer(IServiceLocator serviceLocator, ILoggerFacade loggerFacade)
        {
            _ServiceLocator = serviceLocator;
        }

        public void Initialize(ModuleInfo moduleInfo)
        {
            CreateModule(moduleInfo.ModuleType).Initialize();
        }

        protected virtual IModule CreateModule(string typeName)
        {
            Type moduleType = Type.GetType(typeName, true);
            return (IModule)_ServiceLocator.GetInstance(moduleType);
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Loads the catalog and initializes each WhenAvailable module after the modules it depends on.
    /// Assemblies named by Ref are loaded from their file and found again by their full name.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private static readonly Dictionary<string, Assembly> _LoadedAssemblies = new Dictionary<string, Assembly>();
        private readonly IModuleInitializer _ModuleInitializer;
        private readonly IModuleCatalog _ModuleCatalog;

        static ModuleManager()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                lock (_LoadedAssemblies)
                {
                    Assembly assembly;
                    return _LoadedAssemblies.TryGetValue(args.Name, out assembly) ? assembly : null;
                }
            };
        }

        public ModuleManager(IModuleInitializer moduleInitializer, IModuleCatalog moduleCatalog, ILoggerFacade loggerFacade)
        {
            _ModuleInitializer = moduleInitializer;
            _ModuleCatalog = moduleCatalog;
        }

        public void Run()
        {
            _ModuleCatalog.Load();
            var modules = _ModuleCatalog.Modules.Where(m => m.InitializationMode == InitializationMode.WhenAvailable).ToList();
            var initialized = new HashSet<string>();
            while (modules.Count > 0)
            {
                var ready = modules.FirstOrDefault(m => m.DependsOn.All(d => initialized.Contains(d)));
                if (ready == null)
                {
                    // Unresolvable or cyclic dependencies end in a plain InvalidOperationException
                    // in this stub, whereas Prism validates the catalog and throws its own
                    // modularity exceptions.
                    throw new InvalidOperationException("Module dependencies cannot be resolved: " + string.Join(", ", modules.Select(m => m.ModuleName)));
                }
                if (!string.IsNullOrEmpty(ready.Ref))
                {
                    var assembly = Assembly.LoadFrom(new Uri(ready.Ref).LocalPath);
                    lock (_LoadedAssemblies)
                    {
                        _LoadedAssemblies[assembly.FullName] = assembly;
                    }
                }
                _ModuleInitializer.Initialize(ready);
                initialized.Add(ready.ModuleName);
                modules.Remove(ready);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.Presentation.Regions
{
    public class RegionAdapterMappings
    {
    }

    public interface IRegionBehaviorFactory
    {
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
    }
}

namespace Microsoft.Practices.Composite.Events
{
    public interface IEventAggregator
    {
    }

    /// <summary>
    /// Empty in this stub, unlike Prism, whose aggregator hands out one shared event instance per
    /// type through GetEvent.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
    }
}

namespace Microsoft.Practices.Composite.Presentation.Events
{
    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _Subscribers = new List<Action<TPayload>>();

        /// <summary>
        /// The stub keeps a strong reference to each subscriber and returns no token, unlike Prism,
        /// which by default holds subscribers weakly and returns a SubscriptionToken for
        /// unsubscribing.
        /// </summary>
        public void Subscribe(Action<TPayload> action)
        {
            lock (_Subscribers)
            {
                _Subscribers.Add(action);
            }
        }

        /// <summary>
        /// Subscribers run synchronously on the publishing thread in this stub, while Prism can
        /// route each subscriber to the UI or a background thread as its subscription asks.
        /// </summary>
        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_Subscribers)
            {
                subscribers = _Subscribers.ToArray();
            }
            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}

namespace Microsoft.Practices.Composite.UnityExtensions
{
    /// <summary>
    /// Marks a container as set up by a bootstrapper; it adds nothing to the container.
    /// </summary>
    public class UnityBootstrapperExtension : Microsoft.Practices.Unity.UnityContainerExtension
    {
        protected override void Initialize()
        {
        }
    }

    /// <summary>
    /// The steps of a bootstrapper that a subclass overrides or calls from its Run.
    /// </summary>
    public abstract class Bootstrapper
    {
        protected ILoggerFacade Logger { get; set; }

        protected IModuleCatalog ModuleCatalog { get; set; }

        protected DependencyObject Shell { get; set; }

        public abstract void Run(bool runWithDefaultConfiguration);

        protected virtual ILoggerFacade CreateLogger()
        {
            return null;
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void RegisterFrameworkExceptionTypes()
        {
            ExceptionExtensions.RegisterFrameworkExceptionType(typeof(CommonServiceLocator.ActivationException));
        }

        protected virtual IModuleCatalog CreateModuleCatalog()
        {
            return new ModuleCatalog();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        protected virtual RegionAdapterMappings ConfigureRegionAdapterMappings()
        {
            return ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
        }

        protected virtual IRegionBehaviorFactory ConfigureDefaultRegionBehaviors()
        {
            return ServiceLocator.Current.GetInstance<IRegionBehaviorFactory>();
        }

        protected virtual void ConfigureServiceLocator()
        {
        }

        protected virtual void InitializeModules()
        {
            ServiceLocator.Current.GetInstance<IModuleManager>().Run();
        }

        protected virtual void InitializeShell()
        {
        }
    }
}
