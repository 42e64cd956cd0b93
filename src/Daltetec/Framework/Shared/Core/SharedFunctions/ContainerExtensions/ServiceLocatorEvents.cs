using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.ServiceLocation;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// Published with the locator when its scope starts to dispose.
    /// </summary>
    public class ServiceLocatorDisposingEvent : CompositePresentationEvent<IServiceLocator>
    {
    }

    /// <summary>
    /// Published with the locator once its container is disposed.
    /// </summary>
    public class ServiceLocatorDisposedEvent : CompositePresentationEvent<IServiceLocator>
    {
    }
}
