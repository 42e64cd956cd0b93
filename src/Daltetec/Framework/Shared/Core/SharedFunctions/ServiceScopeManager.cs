/*
 * Keeps a registry, under one lock, of service scopes keyed by their locator, each scope's child
 * scopes, and locators grouped by region name. Actions registered for a region run on every
 * locator in it, whether the locator arrived before or after the action. Each scope is torn down
 * through its locator's SetupTeardownManager. Disposing removes the scope from its parent, the
 * scope map and its region. Disposed drops its child list, which must be empty by then, so child
 * scopes must be torn down first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class ServiceScopeManager
    {
        private object _Lock = new object();
        private Dictionary<string, List<Action<IServiceLocator>>> _Actions = new Dictionary<string, List<Action<IServiceLocator>>>();
        private Dictionary<string, List<IServiceLocator>> _ServiceLocators = new Dictionary<string, List<IServiceLocator>>();

        private Dictionary<IServiceLocator, ServiceScope> _ServiceScopes = new Dictionary<IServiceLocator, ServiceScope>();
        private Dictionary<IServiceLocator, List<ServiceScope>> _ChildScopes = new Dictionary<IServiceLocator, List<ServiceScope>>();

        private event TupleEventHandler<ServiceScope> _Registered;
        public event TupleEventHandler<ServiceScope> Registered
        {
            add { _Registered += value; }
            remove { _Registered -= value; }
        }
        public ServiceScope GetScope(IServiceLocator serviceLocator)
        {
            lock (_Lock)
            {
                return _ServiceScopes.ContainsKey(serviceLocator) ? _ServiceScopes[serviceLocator] : null;
            }
        }
        public IEnumerable<ServiceScope> GetChildScopes(IServiceLocator serviceLocator)
        {
            lock (_Lock)
            {
                // Returns a copy, so callers can enumerate it while scopes register or dispose.
                return _ChildScopes.ContainsKey(serviceLocator) ? _ChildScopes[serviceLocator].ToArray() : Enumerable.Empty<ServiceScope>();
            }
        }
        public void RegisterAction(string regionName, Action<IServiceLocator> action)
        {
            if (regionName == null) throw new ArgumentNullException("regionName");
            if (action == null) throw new ArgumentNullException("action");
            lock (_Lock)
            {
                if (!_Actions.ContainsKey(regionName)) _Actions.Add(regionName, new List<Action<IServiceLocator>>());
                _Actions[regionName].Add(action);
                // An action added later is applied at once to each locator already in the region,
                // while the lock is held.
                if (_ServiceLocators.ContainsKey(regionName)) _ServiceLocators[regionName].AllExecute(serviceLocator => action(serviceLocator));
            }
        }
        public void RegisterServiceLocator(ServiceScope scope)
        {
            if (scope == null)
                throw new ArgumentNullException("scope");
            // Captured now, so teardown removes the locator from the region it was registered
            // under.
            string regionName = scope.Name;
            lock (_Lock)
            {
                // Throws if this locator is already registered.
                _ServiceScopes.Add(scope.ServiceLocator, scope);
                if (!_ChildScopes.ContainsKey(scope.ServiceLocator)) _ChildScopes.Add(scope.ServiceLocator, new List<ServiceScope>());
                // The parent scope must already be registered, otherwise this lookup throws
                // KeyNotFoundException.
                if (scope.ServiceLocator.GetParent() != null) _ChildScopes[scope.ServiceLocator.GetParent()].Add(scope);
                if (!_ServiceLocators.ContainsKey(regionName)) _ServiceLocators.Add(regionName, new List<IServiceLocator>());
                _ServiceLocators[regionName].Add(scope.ServiceLocator);
                if (_Actions.ContainsKey(regionName)) _Actions[regionName].AllExecute(a => a(scope.ServiceLocator));
            }
            var serviceLocator = scope.ServiceLocator;
            var setupTeardownManager = serviceLocator.GetInstance<SetupTeardownManager>();
            EventHandler disposingEventHandler = null;
            EventHandler disposedEventHandler = null;
            disposingEventHandler = (s, e) =>
            {
                // Each handler unsubscribes itself first, so teardown runs once per registration.
                setupTeardownManager.Disposing -= disposingEventHandler;
                lock (_Lock)
                {
                    if (serviceLocator.GetParent() != null)
                        _ChildScopes[serviceLocator.GetParent()].Remove(_ServiceScopes[serviceLocator]);
                    _ServiceScopes.Remove(serviceLocator);
                    if (!_ServiceLocators.ContainsKey(regionName) || !_ServiceLocators[regionName].Contains(serviceLocator))
                        throw new InvalidOperationException(@"Fehler beim aufräumen von ServiceScopes");
                    _ServiceLocators[regionName].Remove(serviceLocator);
                    // Empty regions are dropped, but their actions stay in _Actions and run again
                    // for locators registered there later.
                    if (_ServiceLocators[regionName].Count == 0)
                        _ServiceLocators.Remove(regionName);
                }
            };
            disposedEventHandler = (s, e) =>
            {
                setupTeardownManager.Disposed -= disposedEventHandler;
                lock (_Lock)
                {
                    // Child scopes remove themselves from this list in their own Disposing
                    // handlers; any entry left means a child outlived its parent.
                    if (_ChildScopes[serviceLocator].Count != 0)
                    {
                        throw new InvalidOperationException(@"ChildScopes nicht erfolgreich geleert");
                    }
                    _ChildScopes.Remove(serviceLocator);
                }
            };
            setupTeardownManager.Disposing += disposingEventHandler;
            setupTeardownManager.Disposed += disposedEventHandler;
            // Raised outside the lock, once the teardown handlers are attached.
            _Registered.SafeInvoke(this, new TupleEventArgs<ServiceScope>(scope));
        }
    }
}
