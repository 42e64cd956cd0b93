/*
 * Marks this assembly as a Client location and declares test modules for it. The modules are a
 * core module named "ClientCore" with a duplex service contract, an on-demand module that depends
 * on that name, and an abstract module type.
 */
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.Composite.Modularity;

[assembly: AssemblyLocations(AssemblyLocations.Client)]

namespace TestModules.Client
{
    [Module(ModuleName = "ClientCore")]
    [ModuleServiceContract(typeof(ICmcCacheManager), ModuleServiceKind.Duplex)]
    public class ClientCoreModule : IModule
    {
        public void Initialize()
        {
        }
    }

    [Module(OnDemand = true)]
    [ModuleDependency("ClientCore")]
    public class ClientOnDemandModule : IModule
    {
        public void Initialize()
        {
        }
    }

    public abstract class ClientModuleBase : IModule
    {
        public abstract void Initialize();
    }
}
