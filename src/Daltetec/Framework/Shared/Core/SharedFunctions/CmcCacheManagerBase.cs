using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// This class can be used to make an CMC Cache Manager that needs threadsafe access,
    /// notifications of state changes.
    /// </summary>
    public abstract class CmcCacheManagerBase : ICmcCacheManager
    {
        private SetupTeardownManager _SetupTeardownManager;
        /// <summary>
        /// Each registration is stored as a priority, a weak reference to the delegate target, and
        /// the method. The registry therefore does not keep subscribers alive, and entries whose
        /// target has been collected are pruned when the actions run. A static method has no
        /// target, so after its first call at registration it is treated as dead.
        /// </summary>
        private List<Tuple<int, WeakReference, MethodInfo>> _CacheActions = new List<Tuple<int, WeakReference, MethodInfo>>();
        private object _Lock = new object();
        private bool _IsCacheEnabled;

        /// <summary>
        /// Does whatever is needed when the CMC caches are disabled during a client request.
        /// This is done at the SetupTeardownManager, when the first CMC factory is torn down.
        /// </summary>
        protected abstract void OnCmcCachesDisabling();

        /// <summary>
        /// This method should return the priority when a sender registers
        /// </summary>
        /// <seealso cref="RegisterCacheAction"/>
        protected abstract int GetPrio(object sender);

        /// <summary>
        /// Instantiates a new instance of the CmcCacheManager.
        /// This CmcCacheManager is intended to be sticky for the entire time
        /// until the CMC caches are disabled.
        /// When a CMC cache factory gets disposed then, the entire cmc caches are 
        /// disabled and the event <see cref="SetupTeardownManager.CmcCachesDisabling"/>
        /// is fired.
        /// After that event, <see cref="OnCmcCachesDisabling"/> is called, so inheriting
        /// classes are able to call code that is obviously not thread save in some cases.
        /// </summary>
        /// <param name="serviceLocator">The service locator that was used to obtain this instance.</param>
        protected CmcCacheManagerBase(Microsoft.Practices.ServiceLocation.IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
            _SetupTeardownManager = serviceLocator.GetInstance<SetupTeardownManager>();

            // Subscribing keeps this instance reachable from SetupTeardownManager until the
            // handler unsubscribes itself.
            _SetupTeardownManager.CmcCachesDisabling += OnCmcCachesDisablingInternal;

            // The root locator's manager supplies the starting state, so a manager built in a
            // child locator agrees with the root on whether caching is enabled.
            var ambientServiceLocator = GetAmbientServiceLocator();
            if (ambientServiceLocator != ServiceLocator && ambientServiceLocator.IsRegistered<ICmcCacheManager>())
            {
                var ambientCacheManager = (CmcCacheManagerBase)ambientServiceLocator.GetInstance<ICmcCacheManager>();
                // Setting this through the property would run cache actions, but none are
                // registered yet at this point.
                IsCacheEnabled = ambientCacheManager.IsCacheEnabled;
            }
        }

        /// <summary>
        /// Gets whether the cache is enabled.
        /// </summary>
        protected bool IsCacheEnabled
        {
            get { return _IsCacheEnabled;  }
            set
            {
                lock (_Lock)
                {
                    // Actions run only on a real change of state, and under the lock, so
                    // concurrent toggles are serialised and a repeated value does nothing.
                    if (_IsCacheEnabled != value)
                    {
                        _IsCacheEnabled = value;
                        ExecuteCacheActions(_IsCacheEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the service locator that was used to create this instance.
        /// </summary>
        protected Microsoft.Practices.ServiceLocation.IServiceLocator ServiceLocator { get; private set; }

        #region Private methods

        private Microsoft.Practices.ServiceLocation.IServiceLocator GetAmbientServiceLocator()
        {
            var locator = ServiceLocator;
            // Walks up until GetParent returns null; the locator reached is the root.
            while (locator.GetParent() != null)
            {
                locator = locator.GetParent();
            }
            return locator;
        }

        /// <summary>
        /// Is called, when the first CMC cache factory is disposed.
        /// It needs a own implementation to allow thread safe broing of the event.
        /// </summary>
        private void OnCmcCachesDisablingInternal(object sender, EventArgs e)
        {
            // Unsubscribing first means a second firing of the event does not run this teardown
            // again. The subclass hook runs while ServiceLocator is still set.
            _SetupTeardownManager.CmcCachesDisabling -= OnCmcCachesDisablingInternal;
            OnCmcCachesDisabling();

            // Disabling runs the registered actions in descending priority.
            IsCacheEnabled = false;

            // With ServiceLocator cleared, later IsCacheEnabled changes skip the cache actions
            // entirely.
            _SetupTeardownManager = null;
            ServiceLocator = null;
        }

        #endregion

        #region ICmcCacheManager Members

        public void RegisterCacheAction(object sender, Action<bool> cacheAction)
        {
            var priority = GetPrio(sender);

            lock (_Lock)
            {
                _CacheActions.Add(Tuple.Create(priority, new WeakReference(cacheAction.Target), cacheAction.Method));

                // The new subscriber is called at once with the current state, so it starts in step
                // with the manager.
                cacheAction.Invoke(IsCacheEnabled);
            }
        }

        private void ExecuteCacheActions(bool isEnabled)
        {
            lock (_Lock)
            {
                //Damit der LifetimeManager geschlossen werden kann,
                //wärend Cache Actions aufgerufen werden.
                if (ServiceLocator == null)
                    return;

                Tuple<int, WeakReference, MethodInfo>[] cacheActions = null;
                // Enabling runs ascending priority and disabling runs descending, so teardown
                // mirrors setup. With priorities 1, 5 and 9, enabling runs 1, 5, 9 and disabling
                // runs 9, 5, 1.
                if (isEnabled)
                {    //Bei aktivieren den Cache von klein nach gross
                    // ToArray takes a snapshot, so dead entries can be removed from _CacheActions
                    // while the snapshot is iterated.
                    cacheActions = _CacheActions.OrderBy(x => x.Item1).ToArray();
                }
                else
                {
                    //Bei deaktivieren den Cache von gross nach klein
                    cacheActions = _CacheActions.OrderByDescending(x => x.Item1).ToArray();
                }

                // Serial AllExecute with no policy: an exception thrown by one action stops the
                // rest, and it propagates while the lock is still held.
                cacheActions.AllExecute(a =>
                {
                    var target = a.Item2.Target;
                    if (target != null)
                    {
                        a.Item3.Invoke(target, new object[] { isEnabled });
                    }
                    else
                    {
                        _CacheActions.Remove(a);
                    }
                });

            }
        }

        #endregion
    }
}
