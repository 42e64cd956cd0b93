/*
 * Checks two module catalogs that scan a folder beside the test assembly and list the modules for
 * the client or server side. Describe flattens each module info into one string of name, type,
 * initialization mode, dependencies and service contracts, so whole listings compare as sorted
 * arrays. The "Incompatible" folder holds a module referencing another version of a framework
 * assembly, and each catalog reports it with its own exception. The last test lists modules first
 * and then runs a bootstrapper whose catalog is the server-side one, checking in the log the order
 * of loading and initializing.
 */
using System;
using System.IO;
using System.Linq;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Microsoft.Practices.Composite.Modularity;
using Xunit;

namespace SharedFunctions.Tests
{
    /// <summary>
    /// Swaps a server-side catalog into TestBootstrapper so a real run loads and initializes the
    /// shared modules.
    /// </summary>
    internal class CatalogBootstrapper : TestBootstrapper
    {
        protected override IModuleCatalog CreateModuleCatalog()
        {
            return new AdvancedModuleCatalog(ModuleCatalogTests.Folder("Modules"), AssemblyLocations.Server);
        }
    }

    public class ModuleCatalogTests
    {
        public ModuleCatalogTests()
        {
            Assert.NotNull(TestEnvironment.Log);
        }

        /// <summary>
        /// Resolves names against the test assembly's directory, not the current directory, which
        /// another test changes for a while.
        /// </summary>
        internal static string Folder(string name)
        {
            return Path.Combine(Path.GetDirectoryName(typeof(ModuleCatalogTests).Assembly.Location), name);
        }

        /// <summary>
        /// The type is cut at its first comma to drop the assembly part; dependencies and
        /// Interface:Kind contracts are each joined with "+". A module with one dependency and no
        /// contracts thus ends in "ClientCore " with a trailing space.
        /// </summary>
        private static string Describe(ExtendedModuleInfo module)
        {
            return string.Join(" ", module.ModuleName, module.ModuleType.Split(',')[0], module.InitializationMode,
                string.Join("+", module.DependsOn), string.Join("+", module.ServiceContractInfos.Select(c => c.ServiceInterface.Name + ":" + c.Kind)));
        }

        [Fact]
        public void DaltetecModuleCatalogListsTheModulesOfTheFilesNamedForItsSide()
        {
            var client = new DaltetecModuleCatalog(Folder("Modules"), AssemblyLocations.Client);
            client.Load();
            Assert.Equal(new[]
            {
                "ClientCore TestModules.Client.ClientCoreModule WhenAvailable  ICmcCacheManager:Duplex",
                "ClientOnDemandModule TestModules.Client.ClientOnDemandModule OnDemand ClientCore ",
            }, client.ModuleServiceContractInfos.Select(Describe).OrderBy(d => d));
            // Ref is a file URI; LocalPath turns it back into a path, showing both client modules
            // come from TestModules.Client.dll.
            Assert.All(client.ModuleServiceContractInfos, m => Assert.Equal(Path.Combine(Folder("Modules"), "TestModules.Client.dll"), new Uri(m.Ref).LocalPath));

            var server = new DaltetecModuleCatalog(Folder("Modules"), AssemblyLocations.Server);
            server.Load();
            Assert.Equal(new[] { "SharedBase", "SharedModule" }, server.ModuleServiceContractInfos.Select(m => m.ModuleName).OrderBy(n => n));
            // The scan ends by logging that its discovery domain was unloaded.
            Assert.EndsWith("Discovery domain unloaded", TestEnvironment.Log.Lines.Last());

            // Only the Client and Server sides are accepted; Shared and None fail in the
            // constructor.
            Assert.Throws<ArgumentException>(() => new DaltetecModuleCatalog(Folder("Modules"), AssemblyLocations.Shared));
            Assert.Throws<ArgumentException>(() => new DaltetecModuleCatalog(Folder("Modules"), AssemblyLocations.None));
            // An empty or missing folder fails only at Load, with InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new DaltetecModuleCatalog("", AssemblyLocations.Client).Load());
            Assert.Throws<InvalidOperationException>(() => new DaltetecModuleCatalog(Folder("Missing"), AssemblyLocations.Client).Load());
            // This catalog reports the incompatible module as FileNotFoundException, whereas the
            // other catalog throws the dedicated exception checked below.
            Assert.Throws<FileNotFoundException>(() => new DaltetecModuleCatalog(Folder("Incompatible"), AssemblyLocations.Client).Load());
        }

        [Fact]
        public void ModuleLoaderHelperLoadsTheModulesBesideTheLibrary()
        {
            // Given only a side, LoadModules finds the same two client modules with no folder
            // passed in.
            var catalog = (DaltetecModuleCatalog)ModuleLoaderHelper.LoadModules(AssemblyLocations.Client);
            Assert.Equal(new[] { "ClientCore", "ClientOnDemandModule" }, catalog.ModuleServiceContractInfos.Select(m => m.ModuleName).OrderBy(n => n));
        }

        [Fact]
        public void AnAssemblyReferencingAnotherVersionEndsTheLoadWithItsNames()
        {
            var catalog = new AdvancedModuleCatalog(Folder("Incompatible"), AssemblyLocations.Client);
            var failure = Assert.Throws<DaltetecIncompatibleAssemblyException>(() => catalog.Load());
            // The exception carries the offending file's path, the reference it could not satisfy,
            // and the full name of the assembly actually present.
            Assert.Equal(Path.Combine(Folder("Incompatible"), "TestModules.Legacy.dll"), failure.AssemblyName);
            Assert.StartsWith("System, Version=2.0.0.0", failure.AssemblyFullNameReference);
            // The assembly found is the loaded one that defines Uri.
            Assert.Equal(typeof(Uri).Assembly.FullName, failure.AssemblyFullNameFound);
            // The message is the ExceptionStringTable template filled with those three names in
            // that order, and its text is German.
            Assert.Equal(string.Format(ExceptionStringTable.DaltetecIncompatibleAssemblyExceptionMessage, failure.AssemblyName, failure.AssemblyFullNameReference, failure.AssemblyFullNameFound), failure.Message);
            Assert.StartsWith("Das Programm ist nicht kompatibel", failure.Message);
        }

        /// <summary>
        /// The module assemblies are loaded into the test domain by the module manager only, and
        /// the catalog skips assemblies already loaded: so the listing comes first, in this test.
        /// </summary>
        [Fact]
        public void AdvancedModuleCatalogListsTheModulesForItsSideAndTheModuleManagerInitializesThem()
        {
            // On the client side this catalog lists the shared modules as well as the client ones,
            // unlike the first catalog.
            var client = new AdvancedModuleCatalog(Folder("Modules"), AssemblyLocations.Client);
            client.Load();
            Assert.Equal(new[]
            {
                "ClientCore TestModules.Client.ClientCoreModule WhenAvailable  ICmcCacheManager:Duplex",
                "ClientOnDemandModule TestModules.Client.ClientOnDemandModule OnDemand ClientCore ",
                "SharedBase TestModules.Shared.SharedBaseModule WhenAvailable  ",
                "SharedModule TestModules.Shared.SharedModule WhenAvailable SharedBase ",
            }, client.ModuleServiceContractInfos.Select(Describe).OrderBy(d => d));

            var server = new AdvancedModuleCatalog(Folder("Modules"), AssemblyLocations.Server);
            server.Load();
            Assert.Equal(new[] { "SharedBase", "SharedModule" }, server.ModuleServiceContractInfos.Select(m => m.ModuleName).OrderBy(n => n));

            var log = TestEnvironment.Log;
            TestThread.Run(() =>
            {
                var bootstrapper = new CatalogBootstrapper();
                bootstrapper.Run(true);
                bootstrapper.Shutdown();
            });
            // The log is read only after every locator reports cleaned up.
            Assert.True(TestEnvironment.WaitCleanedUp());
            var lines = log.Lines.ToList();
            // For each message, FindLastIndex gives its last position in the log, or -1 if it is
            // absent.
            var order = new[] { "Loading Module SharedBaseModule", "Initialized SharedBaseModule", "Loading Module SharedModule", "Initialized SharedModule" }
                .Select(text => lines.FindLastIndex(l => l.EndsWith(text))).ToArray();
            Assert.DoesNotContain(-1, order);
            // The indices must already be ascending, e.g. 10, 12, 13, 15 passes but 13, 15, 10, 12
            // fails, so SharedBase is loaded and initialized before SharedModule, which depends on
            // it.
            Assert.Equal(order.OrderBy(i => i), order);
        }
    }
}
