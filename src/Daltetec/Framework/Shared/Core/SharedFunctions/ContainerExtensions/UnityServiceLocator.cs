using System;
using System.Collections.Generic;
using System.Threading;
using CommonServiceLocator;
using Microsoft.Practices.Unity;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// Service locator over a Unity container. It remembers the thread it was made on and the
    /// locator of its container's parent; resolves run under the container's read lock when the
    /// container has a <see cref="ReaderWriterLockExtension"/>.
    /// </summary>
    public class UnityServiceLocator : ServiceLocatorImplBase, Microsoft.Practices.ServiceLocation.IServiceLocator
    {
        private readonly IUnityContainer _Container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _Container = container;
            Thread = Thread.CurrentThread;
            if (container.Parent != null)
            {
                Parent = (Microsoft.Practices.ServiceLocation.IServiceLocator)container.Parent.Resolve(typeof(Microsoft.Practices.ServiceLocation.IServiceLocator), null);
            }
        }

        /// <summary>
        /// The locator of the parent container, null for a root container.
        /// </summary>
        public Microsoft.Practices.ServiceLocation.IServiceLocator Parent { get; private set; }

        /// <summary>
        /// The thread this locator was made on.
        /// </summary>
        public Thread Thread { get; private set; }

        public bool IsDisposed { get; set; }

        public string ScopeName { get; set; }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return Read(() => _Container.Resolve(serviceType, key));
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return Read(() => _Container.ResolveAll(serviceType));
        }

        private T Read<T>(Func<T> resolve)
        {
            var readerWriterLock = _Container.Configure<ReaderWriterLockExtension>();
            return readerWriterLock == null ? resolve() : readerWriterLock.Read(resolve);
        }
    }
}
