namespace Microsoft.Practices.ServiceLocation
{
    using Daltetec.Framework.Shared.Core.SharedFunctions;
    using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;

    using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.Unity;
    using Microsoft.Practices.Unity;

    using UnityServiceLocator = Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions.UnityServiceLocator;

    /// <summary>
    /// Extension methods that treat an IServiceLocator as a Unity-backed locator. Several members
    /// cast to UnityServiceLocator, so they throw InvalidCastException for any other
    /// implementation.
    /// </summary>
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        /// <summary>
        /// Schreibt einen Trace-Eintrag
        /// </summary>
        /// <param name="serviceLocator"></param>
        /// <param name="severity"></param>
        /// <param name="msg"></param>
        public static void WriteLog(this IServiceLocator serviceLocator, TraceEventType severity, string msg, params object[] parameters)
        {
            // The locator itself is not used. The entry goes straight to LoggingHelper, so it is
            // the same for every container.
            LoggingHelper.Write(severity, msg, parameters);
        }
        /// <summary>
        /// Schreibt einen Trace-Eintrag
        /// </summary>
        /// <param name="serviceLocator"></param>
        /// <param name="severity"></param>
        /// <param name="msg"></param>
        public static void WriteLog(this IServiceLocator serviceLocator, TraceEventType severity, Exception e)
        {
            LoggingHelper.Write(severity, e);
        }

        /// <summary>
        /// Returns the Parent of the UnityServiceLocator. The locator must be a UnityServiceLocator
        /// or the cast throws.
        /// </summary>
        [DebuggerStepThrough]
        public static IServiceLocator GetParent(this IServiceLocator serviceLocator)
        {
            return ((UnityServiceLocator)serviceLocator).Parent;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerStepThrough]
        public static bool IsDisposed(this IServiceLocator serviceLocator)
        {
            return ((UnityServiceLocator)serviceLocator).IsDisposed;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerStepThrough]
        public static Thread GetThread(this IServiceLocator serviceLocator)
        {
            return ((UnityServiceLocator)serviceLocator).Thread;
        }
        /// <summary>
        /// Verifiziert den Zugriff auf den zugerordneten <see cref="Dispatcher"/>. 
        /// </summary>
        /// <exception cref="InvalidOperationException">Falsche Thread-Affinität. (Wenn der aktuelle Thread dem zugeordneten Dispatcher nicht zugeordnet ist.)</exception>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerStepThrough]
        public static void VerifyAccess(this IServiceLocator serviceLocator)
        {
            // GetDispatcher can return null when no Dispatcher was ever created for the
            // container's thread. In that case the check is skipped and any thread is accepted.
            Dispatcher dispatcher = serviceLocator.GetDispatcher();
            if (dispatcher != null)
            {
                dispatcher.VerifyAccess();
            }
        }

        /// <summary>
        /// Bestimmt ob der Aufruf im Dispatcher-Kontext des Containers ausgeführt wird.
        /// </summary>
        /// <param name="serviceLocator"></param>
        /// <returns>Ob sich der Aufrufer im Dispatcher-Kontext des Containers befindet.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerStepThrough]
        public static bool CheckAccess(this IServiceLocator serviceLocator)
        {
            return serviceLocator.GetDispatcher()?.CheckAccess() ?? true;
        }

        /// <summary>
        /// Gibt den dem Container zugeordneten <see cref="Dispatcher"/> zurück.
        /// </summary>
        /// <returns>Der dem Container zugeordnete <see cref="Dispatcher"/>.</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerStepThrough]
        public static Dispatcher GetDispatcher(this IServiceLocator serviceLocator)
        {
            // Dispatcher.FromThread does not create a Dispatcher. It returns null for a thread
            // that never had one.
            return Dispatcher.FromThread(serviceLocator.GetThread());
        }

        /// <summary>
        /// Der übergebene Typ scopes this auf eine Region.
        /// </summary>
        /// <typeparam name="TFrom"></typeparam>
        /// <typeparam name="TTo"></typeparam>
        /// <param name="serviceLocator"></param>
        /// <param name="regionName"></param>
        public static void RegisterTypeForServiceScope<TFrom, TTo>(this IServiceLocator serviceLocator, string regionName) where TTo : TFrom
        {
            RegisterTypeForServiceScope<TFrom, TTo>(serviceLocator, regionName, null, LifetimePolicy.Transient);
        }
        /// <summary>
        /// Der übergebene Typ scopes this auf eine Region.
        /// </summary>
        /// <typeparam name="TFrom"></typeparam>
        /// <typeparam name="TTo"></typeparam>
        /// <param name="serviceLocator"></param>
        /// <param name="regionName"></param>
        /// <param name="lifetime"></param>
        public static void RegisterTypeForServiceScope<TFrom, TTo>(this IServiceLocator serviceLocator, string regionName, LifetimePolicy lifetime) where TTo : TFrom
        {
            RegisterTypeForServiceScope<TFrom, TTo>(serviceLocator, regionName, null, lifetime);
        }
        /// <summary>
        /// Der übergebene Typ scopes this auf eine Region.
        /// </summary>
        /// <typeparam name="TFrom"></typeparam>
        /// <typeparam name="TTo"></typeparam>
        /// <param name="serviceLocator"></param>
        /// <param name="regionName"></param>
        /// <param name="name"></param>
        public static void RegisterTypeForServiceScope<TFrom, TTo>(this IServiceLocator serviceLocator, string regionName, string name) where TTo : TFrom
        {
            RegisterTypeForServiceScope<TFrom, TTo>(serviceLocator, regionName, name, LifetimePolicy.Transient);
        }
        /// <summary>
        /// Der übergebene Typ scopes this auf eine Region.
        /// </summary>
        /// <typeparam name="TFrom"></typeparam>
        /// <typeparam name="TTo"></typeparam>
        /// <param name="serviceLocator"></param>
        /// <param name="regionName"></param>
        /// <param name="name"></param>
        /// <param name="lifetime"></param>
        public static void RegisterTypeForServiceScope<TFrom, TTo>(this IServiceLocator serviceLocator, string regionName, string name, LifetimePolicy lifetime) where TTo : TFrom
        {
            // The registration is only deferred here. The action runs later against each scope
            // locator that ServiceScopeManager creates for the region, so nothing is registered in
            // this container.
            serviceLocator.GetInstance<ServiceScopeManager>().RegisterAction(regionName, (scopeServiceLocator) =>
            {
                RegisterType<TFrom, TTo>(scopeServiceLocator, name, lifetime);
            });
        }

        public static void RegisterType<TFrom, TTo>(this IServiceLocator serviceLocator) where TTo : TFrom
        {
            RegisterType<TFrom, TTo>(serviceLocator, null, LifetimePolicy.Transient);
        }
        public static void RegisterType<TFrom, TTo>(this IServiceLocator serviceLocator, string name) where TTo : TFrom
        {
            RegisterType<TFrom, TTo>(serviceLocator, name, LifetimePolicy.Transient);
        }
        public static void RegisterType<TFrom, TTo>(this IServiceLocator serviceLocator, LifetimePolicy lifetime) where TTo : TFrom
        {
            RegisterType<TFrom, TTo>(serviceLocator, null, lifetime);
        }
        public static void RegisterType<TFrom, TTo>(this IServiceLocator serviceLocator, string name, LifetimePolicy lifetime) where TTo : TFrom
        {
            // All registrations go through the IUnityContainer resolved from the locator, not
            // through the locator itself.
            IUnityContainer container = serviceLocator.GetInstance<IUnityContainer>();

            // Wir wollen keine Race-Conditions haben. Während wir diesen Block durchlaufen, darf sich der Inhalt des Containers nicht ändern.
            // (Auch nicht aus einem anderen Thread)
            container.Configure<ReaderWriterLockExtension>().TryEnterWriteLock(typeof(TTo), name);
            try
            {
                // For singletons, the constructor and its arguments are fixed at registration
                // time. Each argument is resolved through this locator via
                // FixLevelResolvedParameter, so it does not come from whichever child container
                // later resolves the singleton.
                if (lifetime == LifetimePolicy.ContainerControlled)
                {
                    // Finde einen Konstruktor mit den meisten Parametern
                    ConstructorInfo constructor = typeof(TTo).GetConstructors(BindingFlags.Instance | BindingFlags.Public).OrderByDescending(i => i.GetParameters().Count()).FirstOrDefault();

                    // Überspringe die Übergabe der Konstruktoren falls es keinen Parameterlosen Konstruktor gibt
                    if (constructor != null)
                    {
                        // Konstruktor-Aufruf mit den Abhängigkeiten aus dem Container
                        object[] parameterList = constructor.GetParameters().Select(p => new FixLevelResolvedParameter(p.ParameterType, serviceLocator)).ToArray();
                        // The constructor with the most parameters wins. Among constructors with
                        // equal counts the pick depends on reflection order. A type with no public
                        // constructor falls through to the plain registration below.
                        InjectionConstructor injectionConstructor = new InjectionConstructor(parameterList);
                        container.RegisterType<TFrom, TTo>(name, GetLifetimeManager(lifetime), injectionConstructor);
                        // Returning inside try still runs the finally block, so the write lock is
                        // released.
                        return;
                    }
                }

                // This path covers every lifetime other than ContainerControlled, and singletons
                // that have no public constructor.
                container.RegisterType<TFrom, TTo>(name, GetLifetimeManager(lifetime));
            }
            finally
            {
                // This runs even when registration throws. If the earlier TryEnterWriteLock had
                // thrown instead, this finally would never be reached, so there is no unmatched
                // exit.
                container.Configure<ReaderWriterLockExtension>().ExitWriteLock();
            }
        }

        public static void RegisterInstance<T>(this IServiceLocator serviceLocator, T instance, LifetimePolicy lifetime)
        {
            RegisterInstance(serviceLocator, typeof(T), null, instance, lifetime);
        }
        public static void RegisterInstance<T>(this IServiceLocator serviceLocator, string name, T instance, LifetimePolicy lifetime)
        {
            RegisterInstance(serviceLocator, typeof(T), name, instance, lifetime);
        }

        /// <summary>
        /// Reaches the extension's private "readerWriterLock" field by reflection, so that the
        /// plain blocking EnterWriteLock can be replaced with a 3-second timeout. Renaming that
        /// field makes GetField return null and this throws NullReferenceException.
        /// </summary>
        private static void TryEnterWriteLock(this ReaderWriterLockExtension extension, Type type, string name)
        {
            var readerWriterLock = (ReaderWriterLockSlim)typeof(ReaderWriterLockExtension).GetField("readerWriterLock", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField).GetValue(extension);
            // A timeout here usually means the current thread already holds a read lock on the
            // container, for example while resolving a constructor that registers something.
            // Waiting would then deadlock, so the call fails after 3 s instead.
            if (!readerWriterLock.TryEnterWriteLock(TimeSpan.FromMilliseconds(3000)))
            {
                string message = $"Don t call RegisterInstance in ctor (Type={type.FullName}, Name={name}";
                LoggingHelper.Write(TraceEventType.Critical, message);
                Console.Beep();

                // The LockRecursionException is raised even when the timeout is real contention
                // from another thread, not recursion.
                throw new LockRecursionException(message);
            }
        }

        public static void RegisterInstance(this IServiceLocator serviceLocator, Type t, string name, object instance, LifetimePolicy lifetime)
        {
            // A transient lifetime would hand out a new object on each resolve, which contradicts
            // registering one fixed instance.
            if (lifetime == LifetimePolicy.Transient)
                throw new System.ArgumentException("LifetimePolicy.Transient is not valid for RegisterInstance");

            IUnityContainer container = serviceLocator.GetInstance<IUnityContainer>();

            // Wir wollen keine Race-Conditions haben. Während wir diesen Block durchlaufen, darf sich der Inhalt des Containers nicht ändern.
            // (Auch nicht aus einem anderen Thread)
            container.Configure<ReaderWriterLockExtension>().TryEnterWriteLock(t, name);
            try
            {
                container.RegisterInstance(t, name, instance, GetLifetimeManager(lifetime));
            }
            finally
            {
                container.Configure<ReaderWriterLockExtension>().ExitWriteLock();
            }
        }

        public static void RegisterInstanceForServiceScope<T>(this IServiceLocator serviceLocator, string regionName, Func<IServiceLocator, T> instance, LifetimePolicy lifetime)
        {
            serviceLocator.GetInstance<ServiceScopeManager>().RegisterAction(regionName, (scopeServiceLocator) =>
            {
                // The factory runs once per scope creation, so each region scope gets its own
                // instance rather than a shared one.
                scopeServiceLocator.RegisterInstance<T>(instance(scopeServiceLocator), lifetime);
            });
        }
        public static void RegisterInstanceForServiceScope<T>(this IServiceLocator serviceLocator, string regionName, string name, Func<IServiceLocator, T> instance, LifetimePolicy lifetime)
        {
            serviceLocator.GetInstance<ServiceScopeManager>().RegisterAction(regionName, (scopeServiceLocator) =>
            {
                scopeServiceLocator.RegisterInstance<T>(name, instance(scopeServiceLocator), lifetime);
            });
        }
        public static void RegisterInstanceForServiceScope(this IServiceLocator serviceLocator, string regionName, Type t, string name, Func<IServiceLocator, object> instance, LifetimePolicy lifetime)
        {
            serviceLocator.GetInstance<ServiceScopeManager>().RegisterAction(regionName, (scopeServiceLocator) =>
            {
                scopeServiceLocator.RegisterInstance(t, name, instance(scopeServiceLocator), lifetime);
            });
        }

        public static bool IsRegistered<T>(this IServiceLocator serviceLocator)
        {
            return serviceLocator.GetInstance<IUnityContainer>().IsRegistered<T>();
        }

        public static bool IsRegistered<T>(this IServiceLocator serviceLocator, string nameToCheck)
        {
            return serviceLocator.GetInstance<IUnityContainer>().IsRegistered<T>(nameToCheck);
        }

        public static LifetimePolicy GetLifetimePolicy<T>(this IServiceLocator serviceLocator, string name)
        {
            // Matches the registered type and requires an exact name (null for the default). First
            // throws InvalidOperationException when there is no such registration.
            ContainerRegistration containerRegistration = serviceLocator.GetInstance<IUnityContainer>().Registrations.First(r => r.RegisteredType == typeof(T) && r.Name == name);
            return GetLifetimePolicy(containerRegistration.LifetimeManagerType);
        }
        public static Type GetMappedType(this IServiceLocator serviceLocator, Type serviceInterface)
        {
            ContainerRegistration containerRegistration = serviceLocator.GetInstance<IUnityContainer>().Registrations.First(r => r.RegisteredType == serviceInterface);
            // When a type is registered under itself (for example via RegisterInstance), the
            // stored value's runtime type is reported instead. GetValue returns null if nothing
            // has been created yet, and then the registered type is reported.
            Type mappedType = containerRegistration.MappedToType == containerRegistration.RegisteredType
                                  ? containerRegistration.LifetimeManager.GetValue()?.GetType() ?? containerRegistration.MappedToType
                                  : containerRegistration.MappedToType;
            return mappedType;
        }

        private static LifetimeManager GetLifetimeManager(LifetimePolicy lifetime)
        {
            switch (lifetime)
            {
                case LifetimePolicy.None:
                    // None exists only as the result GetLifetimePolicy gives for unknown managers.
                    // It is rejected as an input.
                    throw new ArgumentException("Do not specify LifetimePolicy.None explicitly. Omit the lifetime parameter instead.");
                case LifetimePolicy.Transient:
                    return new TransientLifetimeManager();
                case LifetimePolicy.ContainerControlled:
                    return new ContainerControlledLifetimeManager();
                case LifetimePolicy.Hierarchical:
                    return new HierarchicalLifetimeManager();
                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Exact type comparison only. Any subclass or other manager maps to None.
        /// </summary>
        private static LifetimePolicy GetLifetimePolicy(Type lifetimeManagerType)
        {
            if (lifetimeManagerType == typeof(TransientLifetimeManager))
            {
                return LifetimePolicy.Transient;
            }
            if (lifetimeManagerType == typeof(ContainerControlledLifetimeManager))
            {
                return LifetimePolicy.ContainerControlled;
            }
            if (lifetimeManagerType == typeof(HierarchicalLifetimeManager))
            {
                return LifetimePolicy.Hierarchical;
            }
            return LifetimePolicy.None;
        }
    }
}
