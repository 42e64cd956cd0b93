// Stand-in for the called part of Unity 2 (Microsoft.Practices.Unity, Microsoft.Practices.ObjectBuilder2).
// Registration, resolution, lifetimes, child containers and extensions are handed on to Unity 5.11
// (namespace Unity); this layer keeps the Unity 2 call forms and does itself only what Unity 5 has
// no counterpart for: RemoveAllExtensions and the lookup of added extensions by Configure.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Practices.ObjectBuilder2;

namespace Microsoft.Practices.ObjectBuilder2
{
    /// <summary>
    /// Empty in this stub, whereas the ObjectBuilder2 IBuilderContext in Unity 2 carries the state
    /// of the build, such as the build key, the existing object and the policies.
    /// </summary>
    public interface IBuilderContext
    {
    }

    public interface IDependencyResolverPolicy
    {
        object Resolve(IBuilderContext context);
    }
}

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Holds only part of the Unity 2 interface: BuildUp and Teardown are absent, and Resolve and
    /// ResolveAll take no resolver overrides, which Unity 2 accepts as trailing params arguments.
    /// </summary>
    public interface IUnityContainer : IDisposable
    {
        IUnityContainer Parent { get; }
        IEnumerable<ContainerRegistration> Registrations { get; }
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers);
        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime);
        object Resolve(Type t, string name);
        IEnumerable<object> ResolveAll(Type t);
        bool IsRegistered(Type t, string name);
        IUnityContainer AddExtension(UnityContainerExtension extension);
        object Configure(Type configurationInterface);
        IUnityContainer RemoveAllExtensions();
        IUnityContainer CreateChildContainer();
    }

    public class UnityContainer : IUnityContainer
    {
        private readonly global::Unity.IUnityContainer _Inner;
        private readonly List<UnityContainerExtension> _Extensions = new List<UnityContainerExtension>();
        private bool _IsDisposed;

        public UnityContainer() : this(new global::Unity.UnityContainer(), null)
        {
        }

        private UnityContainer(global::Unity.IUnityContainer inner, IUnityContainer parent)
        {
            _Inner = inner;
            Parent = parent;
            // IUnityContainer resolves to the container that resolves it.
            _Inner.RegisterInstance(typeof(IUnityContainer), null, this, new global::Unity.Lifetime.ContainerControlledLifetimeManager());
        }

        public IUnityContainer Parent { get; private set; }

        public IEnumerable<ContainerRegistration> Registrations
        {
            get { return _Inner.Registrations.Select(r => new ContainerRegistration(r.RegisteredType, r.MappedToType, r.Name, LifetimeManager.Wrap(r.LifetimeManager))).ToList(); }
        }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            // A null lifetime manager fails here on reading Inner, whereas Unity 2 takes a null
            // lifetime manager in RegisterType and leaves the registration with its default
            // lifetime.
            _Inner.RegisterType(from, to, name, (global::Unity.Lifetime.ITypeLifetimeManager)lifetimeManager.Inner, injectionMembers.Select(m => m.Inner).ToArray());
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
        {
            var instanceLifetime = lifetime.Inner as global::Unity.Lifetime.IInstanceLifetimeManager;
            if (instanceLifetime != null)
            {
                _Inner.RegisterInstance(t, name, instance, instanceLifetime);
            }
            else
            {
                // Unity 5 keeps a hierarchical lifetime for factories only: the factory hands out the instance.
                _Inner.RegisterFactory(t, name, (c, type, n) => instance, (global::Unity.Lifetime.IFactoryLifetimeManager)lifetime.Inner);
            }
            return this;
        }

        public object Resolve(Type t, string name)
        {
            try
            {
                return _Inner.Resolve(t, name);
            }
            catch (global::Unity.ResolutionFailedException e)
            {
                throw new ResolutionFailedException(t, name, e.InnerException ?? e);
            }
        }

        public IEnumerable<object> ResolveAll(Type t)
        {
            return global::Unity.UnityContainerExtensions.ResolveAll(_Inner, t);
        }

        public bool IsRegistered(Type t, string name)
        {
            return _Inner.IsRegistered(t, name);
        }

        public IUnityContainer AddExtension(UnityContainerExtension extension)
        {
            ((global::Unity.UnityContainer)_Inner).AddExtension(extension);
            lock (_Extensions)
            {
                _Extensions.Add(extension);
            }
            return this;
        }

        public object Configure(Type configurationInterface)
        {
            lock (_Extensions)
            {
                return _Extensions.FirstOrDefault(configurationInterface.IsInstanceOfType);
            }
        }

        public IUnityContainer RemoveAllExtensions()
        {
            lock (_Extensions)
            {
                _Extensions.ForEach(e => e.Remove());
                _Extensions.Clear();
            }
            return this;
        }

        public IUnityContainer CreateChildContainer()
        {
            return new UnityContainer(_Inner.CreateChildContainer(), this);
        }

        public void Dispose()
        {
            if (_IsDisposed)
            {
                return;
            }
            _IsDisposed = true;
            _Inner.Dispose();
        }
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(typeof(T), typeof(T), null, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), name, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterInstance<T>(this IUnityContainer container, T instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(typeof(T), null, instance, lifetimeManager);
        }

        public static T Resolve<T>(this IUnityContainer container)
        {
            return (T)container.Resolve(typeof(T), null);
        }

        public static bool IsRegistered<T>(this IUnityContainer container)
        {
            return container.IsRegistered(typeof(T), null);
        }

        public static bool IsRegistered<T>(this IUnityContainer container, string nameToCheck)
        {
            return container.IsRegistered(typeof(T), nameToCheck);
        }

        public static IUnityContainer AddNewExtension<TExtension>(this IUnityContainer container) where TExtension : UnityContainerExtension
        {
            return container.AddExtension((TExtension)container.Resolve(typeof(TExtension), null));
        }

        public static TConfigurator Configure<TConfigurator>(this IUnityContainer container) where TConfigurator : class
        {
            return (TConfigurator)container.Configure(typeof(TConfigurator));
        }
    }

    /// <summary>
    /// Base of the container extensions; Unity 5 calls Initialize when the extension is added.
    /// </summary>
    public abstract class UnityContainerExtension : global::Unity.Extension.UnityContainerExtension
    {
    }

    public class ContainerRegistration
    {
        internal ContainerRegistration(Type registeredType, Type mappedToType, string name, LifetimeManager lifetimeManager)
        {
            RegisteredType = registeredType;
            MappedToType = mappedToType;
            Name = name;
            LifetimeManager = lifetimeManager;
        }

        public Type RegisteredType { get; private set; }
        public Type MappedToType { get; private set; }
        public string Name { get; private set; }
        public LifetimeManager LifetimeManager { get; private set; }
        public Type LifetimeManagerType { get { return LifetimeManager.GetType(); } }
    }

    public abstract class LifetimeManager
    {
        private static readonly ConditionalWeakTable<global::Unity.Lifetime.LifetimeManager, LifetimeManager> _Wrappers = new ConditionalWeakTable<global::Unity.Lifetime.LifetimeManager, LifetimeManager>();

        internal global::Unity.Lifetime.LifetimeManager Inner { get; private set; }

        protected LifetimeManager(global::Unity.Lifetime.LifetimeManager inner)
        {
            Inner = inner;
            lock (_Wrappers)
            {
                _Wrappers.Add(inner, this);
            }
        }

        public object GetValue()
        {
            var value = Inner.GetValue();
            return value == global::Unity.Lifetime.LifetimeManager.NoValue ? null : value;
        }

        internal static LifetimeManager Wrap(global::Unity.Lifetime.LifetimeManager inner)
        {
            lock (_Wrappers)
            {
                LifetimeManager wrapper;
                if (_Wrappers.TryGetValue(inner, out wrapper))
                {
                    return wrapper;
                }
                return inner is global::Unity.Lifetime.HierarchicalLifetimeManager ? new HierarchicalLifetimeManager(inner)
                    : inner is global::Unity.Lifetime.ContainerControlledLifetimeManager ? new ContainerControlledLifetimeManager(inner)
                    : inner is global::Unity.Lifetime.TransientLifetimeManager ? new TransientLifetimeManager(inner)
                    : (LifetimeManager)new OtherLifetimeManager(inner);
            }
        }

        private sealed class OtherLifetimeManager : LifetimeManager
        {
            internal OtherLifetimeManager(global::Unity.Lifetime.LifetimeManager inner) : base(inner) { }
        }
    }

    public class TransientLifetimeManager : LifetimeManager
    {
        public TransientLifetimeManager() : this(new global::Unity.Lifetime.TransientLifetimeManager()) { }
        internal TransientLifetimeManager(global::Unity.Lifetime.LifetimeManager inner) : base(inner) { }
    }

    public class ContainerControlledLifetimeManager : LifetimeManager
    {
        public ContainerControlledLifetimeManager() : this(new global::Unity.Lifetime.ContainerControlledLifetimeManager()) { }
        internal ContainerControlledLifetimeManager(global::Unity.Lifetime.LifetimeManager inner) : base(inner) { }
    }

    /// <summary>
    /// One instance per container: a child container builds its own.
    /// </summary>
    public class HierarchicalLifetimeManager : LifetimeManager
    {
        public HierarchicalLifetimeManager() : this(new global::Unity.Lifetime.HierarchicalLifetimeManager()) { }
        internal HierarchicalLifetimeManager(global::Unity.Lifetime.LifetimeManager inner) : base(inner) { }
    }

    public abstract class InjectionMember
    {
        internal abstract global::Unity.Injection.InjectionMember Inner { get; }
    }

    public class InjectionConstructor : InjectionMember
    {
        private readonly global::Unity.Injection.InjectionConstructor _Inner;

        public InjectionConstructor(params object[] parameterValues)
        {
            _Inner = new global::Unity.Injection.InjectionConstructor(parameterValues);
        }

        internal override global::Unity.Injection.InjectionMember Inner
        {
            get { return _Inner; }
        }
    }

    /// <summary>
    /// A constructor argument of a given type whose value comes from the resolver policy, asked
    /// each time the object is built.
    /// </summary>
    public abstract class TypedInjectionValue : global::Unity.Injection.ParameterBase, global::Unity.Resolution.IResolverFactory<ParameterInfo>
    {
        protected TypedInjectionValue(Type parameterType) : base(parameterType)
        {
        }

        public abstract IDependencyResolverPolicy GetResolverPolicy(Type typeToBuild);

        public global::Unity.Resolution.ResolveDelegate<TContext> GetResolver<TContext>(ParameterInfo info)
            where TContext : global::Unity.Resolution.IResolveContext
        {
            var policy = GetResolverPolicy(info.Member.DeclaringType);
            // The policy is always asked with a null context in this stub, unlike Unity 2, which
            // hands each resolver policy the builder context of the object being built.
            return (ref TContext context) => policy.Resolve(null);
        }
    }

    [Serializable]
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(Type typeRequested, string nameRequested, Exception innerException)
            : base(string.Format("Resolution of the dependency failed, type = \"{0}\", name = \"{1}\": {2}", typeRequested, nameRequested ?? "(none)", innerException.Message), innerException)
        {
        }

        protected ResolutionFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
