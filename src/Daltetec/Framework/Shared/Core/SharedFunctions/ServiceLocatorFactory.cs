using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  public static class ServiceLocatorFactory
  {
    static readonly object _GlobalLock = new object();
    static readonly List<WeakReference> _ServiceLocators = new List<WeakReference>();
    static WeakReference _PossibleServiceLocator = new WeakReference(null);

    static ServiceLocatorFactory()
    {
      // Every ServiceLocator.Current lookup resolves to whichever locator belongs to the calling
      // thread, and is null if that thread has none.
      ServiceLocator.SetLocatorProvider(() => CurrentServiceLocator);
    }

    public static IServiceLocator CurrentServiceLocator
    {
      get
      {

        return FromThread(Thread.CurrentThread);
      }
    }

    /// <summary>
    /// With minimal set, only the locator itself is registered. Otherwise the extension context,
    /// events, teardown manager and lifetime extensions come first, because the locator is resolved
    /// from the container afterwards.
    /// </summary>
    public static IServiceLocator CreateServiceLocator(bool minimal)
    {
      UnityContainer unityContainer = new UnityContainer();
      IServiceLocator locator = null;

      //register extensions:
      if (!minimal)
      {
        //first - our reference context extensions so that we can pass it in to the constructor of anything that needs it
        unityContainer.RegisterType<UnityExtensionContext>(new HierarchicalLifetimeManager());

        //second - the service locator:
        unityContainer
          .RegisterType<IServiceLocator, UnityServiceLocator>(new HierarchicalLifetimeManager());
        //third - the ServiceLocatorDisposing event:

        unityContainer.RegisterType<ServiceLocatorDisposingEvent>(new HierarchicalLifetimeManager());
        //fourth - the ServiceLocatorDisposed event

        unityContainer.RegisterType<ServiceLocatorDisposedEvent>(new HierarchicalLifetimeManager());

        //fifth - our our setup teardown manager
        unityContainer.RegisterType<SetupTeardownManager>(new HierarchicalLifetimeManager());

        //sixth - our automatic lifetime container extension
        unityContainer.AddNewExtension<AutomaticLifetimeContainerExtension>();

        //seventh - our initialize instances extension (runs in post setup)
        unityContainer.AddNewExtension<InitializeInstanceExtension>();

        unityContainer.AddNewExtension<ReaderWriterLockExtension>();

        locator = unityContainer.Resolve<IServiceLocator>();

        // The scope manager is resolved once and registered back as a container-controlled
        // instance, so every later resolve gets this same object.
        locator.RegisterInstance(locator.GetInstance<ServiceScopeManager>(), LifetimePolicy.ContainerControlled); //this must be a service instance

        //register Enterprise Library extensions - these will be container controlled since there is likely to only be one per container
        locator.RegisterType<IExceptionManager, ExceptionManagerImpl>(LifetimePolicy.ContainerControlled);

      }
      else
      {

        locator = new UnityServiceLocator(unityContainer);
        unityContainer.RegisterInstance(locator, new ContainerControlledLifetimeManager());

      }

      // The registry holds only weak references, so a locator nobody else keeps alive can be
      // collected and is then pruned by FromThread.
      lock (_GlobalLock)
      {
        _ServiceLocators.Add(new WeakReference(locator));
      }


      return locator;
    }

    public static IServiceLocator FromThread(Thread thread)
    {
      if (thread == null)
      {
        throw new ArgumentNullException("thread");
      }

      lock (_GlobalLock)
      {
        // A one-entry cache of the last match. A hit on the same thread skips the full scan.
        UnityServiceLocator locator = _PossibleServiceLocator.Target as UnityServiceLocator;
        // Only a miss walks the whole list. If several locators share the thread, the last live
        // one in the list wins.
        if (locator == null || locator.Thread != thread)
        {
          locator = null;
          //get rid of dead references:
          for (int i = 0; i < _ServiceLocators.Count; i++)
          {
            UnityServiceLocator possible = _ServiceLocators[i].Target as UnityServiceLocator;
            if (possible != null)
            {
              if (possible.Thread == thread)
              {
                locator = possible;
              }
            }
            else
            {
              // Dead entries are removed during the scan. Stepping i back keeps the element that
              // shifted into slot i from being skipped.
              _ServiceLocators.RemoveAt(i);
              i--;
            }
          }

          if (locator != null)
          {
            _PossibleServiceLocator.Target = locator;
          }
        }

        // Returns null when no live locator is tied to the thread.
        return locator;
      }

    }

    /// <summary>
    /// This should only be called in unit tests - after everything is done and cleaned up.
    /// </summary>
    /// <returns>False is something isn't teared down correctly - which is BAD :(</returns>
    public static bool ValidateIsCleanedUp()
    {
      // Clears the Enterprise Library container and forces a full collection with finalizers, so
      // only locators still strongly held somewhere count as alive.
      EnterpriseLibraryContainer.Current = null;
      //garbage collect like the devil:
      GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
      GC.WaitForPendingFinalizers();

      foreach (WeakReference reference in _ServiceLocators)
      {
        if (reference.IsAlive)
        {
          return false;
        }
      }

      return true;
    }

  }


}
