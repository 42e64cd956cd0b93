using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.Unity;
using Xunit;

namespace SharedFunctions.Tests
{
    public class ServiceScopeTests
    {
        public ServiceScopeTests()
        {
            Assert.NotNull(TestEnvironment.Log);
        }

        [Fact]
        public void CreateServiceLocatorHandsOutOneSetupTeardownManagerPerContainer()
        {
            TestThread.Run(() =>
            {
                var locator = ServiceLocatorFactory.CreateServiceLocator(false);
                var child = locator.GetInstance<IUnityContainer>().CreateChildContainer().Resolve<Microsoft.Practices.ServiceLocation.IServiceLocator>();
                Assert.Same(locator.GetInstance<SetupTeardownManager>(), locator.GetInstance<SetupTeardownManager>());
                Assert.NotSame(locator.GetInstance<SetupTeardownManager>(), child.GetInstance<SetupTeardownManager>());
                Assert.Same(child.GetInstance<SetupTeardownManager>(), child.GetInstance<SetupTeardownManager>());
            });
        }
    }
}
