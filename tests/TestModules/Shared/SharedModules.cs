/*
 * Marks this assembly as a Shared location and declares two modules that write a log line when
 * initialized. SharedModule depends by name on SharedBaseModule, which is loaded at startup.
 */
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.Composite.Modularity;

[assembly: AssemblyLocations(AssemblyLocations.Shared)]

namespace TestModules.Shared
{
    [ModuleDependency("SharedBase")]
    public class SharedModule : IModule
    {
        public void Initialize()
        {
            LoggingHelper.Write("Initialized SharedModule");
        }
    }

    [Module(ModuleName = "SharedBase", StartupLoaded = true)]
    public class SharedBaseModule : IModule
    {
        public void Initialize()
        {
            LoggingHelper.Write("Initialized SharedBaseModule");
        }
    }
}
