using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public abstract class ContainerLifetimeBase
    {
        private SetupTeardownManager _SetupTeardownManager;

        /// <summary>
        /// Does whatver needed, when the service locater is disposing.
        /// </summary>
        protected abstract void OnServiceLocatorDisposing();

        /// <summary>
        /// Gets the service locator.
        /// </summary>
        protected Microsoft.Practices.ServiceLocation.IServiceLocator ServiceLocator { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ContainerLifetimeBase class.
        /// </summary>
        /// <param name="serviceLocator">The service locator.</param>
        protected ContainerLifetimeBase(Microsoft.Practices.ServiceLocation.IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;

            // Subscribing keeps this instance alive until the Disposing event fires.
            _SetupTeardownManager = serviceLocator.GetInstance<SetupTeardownManager>();

            _SetupTeardownManager.Disposing += OnDisposing;
        }

        private void OnDisposing(object sender, EventArgs e)
        {
            //Do not dispose the LifetimeManager, it is the servicelocater who does that.
            _SetupTeardownManager.Disposing -= OnDisposing;
            _SetupTeardownManager = null;
            // The subclass hook runs while ServiceLocator is still set; it is cleared only
            // afterwards.
            OnServiceLocatorDisposing();
            ServiceLocator = null;
        }
    }
}
