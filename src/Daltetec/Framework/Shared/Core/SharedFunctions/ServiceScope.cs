/*
 * Creates isolated service-locator scopes that are registered with a ServiceScopeManager and torn
 * down in the background. An ambient scope builds a fresh locator. A named scope builds a Unity
 * child container of a given locator, adds ReaderWriterLockExtension and resolves its locator from
 * it. Disposal publishes the disposing event and marks the locator disposed. It then asks
 * SetupTeardownManager to shut down on the thread pool, and the callback disposes the container
 * and publishes the disposed event.
 */
namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  using System;
  using Microsoft.Practices.ServiceLocation;
  using Microsoft.Practices.Unity;
  using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
  using System.Threading;

  public class ServiceScope : IDisposable
  {
    private SetupTeardownManager _SetupTeardownManager;

    public IServiceLocator ServiceLocator { get; private set; }
    
    public string Name { get; private set; }

    public ServiceScope()
    {
      ServiceLocator = ServiceLocatorFactory.CreateServiceLocator(false);
      Name = "Ambient";

      // The ambient scope registers with the manager from its own locator, while a named scope
      // uses its parent's.
      ServiceLocator.GetInstance<ServiceScopeManager>().RegisterServiceLocator(this);

      this._SetupTeardownManager = ServiceLocator.GetInstance<SetupTeardownManager>();
      ((UnityServiceLocator)ServiceLocator).ScopeName = this.Name;
    }

    public ServiceScope(IServiceLocator serviceLocator, string scopeName)
    {
      // Unity child containers fall back to the parent's registrations.
      ServiceLocator = serviceLocator.GetInstance<IUnityContainer>().CreateChildContainer().AddNewExtension<ReaderWriterLockExtension>().Resolve<IServiceLocator>();
      Name = scopeName;

      serviceLocator.GetInstance<ServiceScopeManager>().RegisterServiceLocator(this);

      this._SetupTeardownManager = ServiceLocator.GetInstance<SetupTeardownManager>();
      ((UnityServiceLocator)ServiceLocator).ScopeName = this.Name;
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // A locator already flagged disposed has its teardown queued, so a repeated call does nothing.
      var serviceLocator = ServiceLocator;
      if (disposing && serviceLocator != null && !serviceLocator.IsDisposed())
      {
        DisposeServiceLocator();
      }
    }

    private void DisposeServiceLocator()
    {
      // Both are resolved now because the callback disposes the container before publishing the
      // disposed event.
      var disposedEvent = ServiceLocator.GetInstance<ServiceLocatorDisposedEvent>();
      var container = ServiceLocator.GetInstance<IUnityContainer>();

      ServiceLocator.GetInstance<ServiceLocatorDisposingEvent>().Publish(ServiceLocator);
      ((UnityServiceLocator)ServiceLocator).IsDisposed = true;
      // Dispose returns before teardown ends, and ServiceLocator stays non-null until the callback
      // runs.
      ThreadPool.QueueUserWorkItem(state =>
      {
        _SetupTeardownManager.ShutdownAsync(() =>
        {
          container.RemoveAllExtensions();
          container.Dispose();
          disposedEvent.Publish(ServiceLocator);
          // Cleared only after publishing, so subscribers still receive the locator.
          ServiceLocator = null;
          _SetupTeardownManager = null;
        });
      });
    }
  }
}
