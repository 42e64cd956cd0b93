// Stand-in for Microsoft.Practices.ServiceLocation (Common Service Locator 1.x): the locator
// interface and the static ambient locator, handed on to the CommonServiceLocator 2.0.5 package.
using System;

namespace Microsoft.Practices.ServiceLocation
{
    public interface IServiceLocator : CommonServiceLocator.IServiceLocator
    {
    }

    public static class ServiceLocator
    {
        public static IServiceLocator Current
        {
            get { return (IServiceLocator)CommonServiceLocator.ServiceLocator.Current; }
        }

        public static void SetLocatorProvider(Func<IServiceLocator> newProvider)
        {
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => newProvider());
        }
    }
}
