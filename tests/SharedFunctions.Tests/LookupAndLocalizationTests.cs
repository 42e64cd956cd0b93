/*
 * Checks that the assembly lookup service finds assemblies by partial name and reads static
 * properties by reflection, and that the resource provider and localization helper produce texts,
 * labels and resource keys. The lookup test builds a temporary folder with copies of some built
 * assemblies, one level directly in it and one under an "Assemblies" subfolder, and makes it the
 * current directory while it resolves names. It restores the directory and deletes the folder
 * afterwards. The localization test registers resource types under base keys, switches the UI
 * culture, and counts the change events this raises.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using Daltetec.Framework.Shared.Core.SharedFunctions;
using Xunit;

namespace SharedFunctions.Tests
{
    /// <summary>
    /// Its texts are TestTexts.resx, with a German satellite.
    /// </summary>
    public class TestTexts
    {
    }

    /// <summary>
    /// Gives GetPropertyValue a static property with a known value, found by the type's full name
    /// in the test assembly.
    /// </summary>
    public static class LookupTarget
    {
        public static string Value => "looked up";
    }

    public class AssemblyLookupServiceTests
    {
        /// <summary>
        /// Reading Log forces the one-time bootstrap in TestEnvironment before any test here runs.
        /// </summary>
        public AssemblyLookupServiceTests()
        {
            Assert.NotNull(TestEnvironment.Log);
        }

        [Fact]
        public void LoadWithPartialNameUsesTheTableThenTheFilesBesideTheCurrentDirectory()
        {
            var bin = Path.GetDirectoryName(typeof(AssemblyLookupServiceTests).Assembly.Location);
            // A fresh GUID in "N" form (32 hex digits, no hyphens) keeps each run's folder apart
            // from earlier ones.
            var folder = Path.Combine(Path.GetTempPath(), "lookup-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Assemblies"));
            // FluentValidation and the test executable go directly into the folder, while Stubs
            // and Unity.Container go under "Assemblies", so the lookups below cover both places.
            File.Copy(Path.Combine(bin, "FluentValidation.dll"), Path.Combine(folder, "FluentValidation.dll"));
            File.Copy(Path.Combine(bin, "Stubs.dll"), Path.Combine(folder, "Assemblies", "Stubs.dll"));
            File.Copy(Path.Combine(bin, "SharedFunctions.Tests.exe"), Path.Combine(folder, "SharedFunctions.Tests.exe"));
            File.Copy(Path.Combine(bin, "Unity.Container.dll"), Path.Combine(folder, "Assemblies", "Unity.Container.dll"));
            // The current directory is process-wide, so it is saved here and restored in the
            // finally block even when an assertion fails.
            var previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                TestThread.Run(() =>
                {
                    var service = ServiceLocatorFactory.CreateServiceLocator(false).GetInstance<AssemblyLookupService>();
                    // Null and empty names give null rather than throwing, unlike an unknown name
                    // at the end.
                    Assert.Null(service.LoadWithPartialName(null));
                    Assert.Null(service.LoadWithPartialName(""));
                    // The lowercase query still returns the CommonServiceLocator assembly, so
                    // matching by partial name here is not case-sensitive.
                    Assert.Equal("CommonServiceLocator, Version=2.0.5.0, Culture=neutral, PublicKeyToken=489b6accfaf20ef0", service.LoadWithPartialName("commonservicelocator").FullName);
                    Assert.Equal("Unity.Container", service.LoadWithPartialName("Unity.Container").GetName().Name);
                    Assert.Equal("FluentValidation", service.LoadWithPartialName("FluentValidation").GetName().Name);
                    Assert.Equal("Stubs", service.LoadWithPartialName("Stubs").GetName().Name);
                    // Arguments are the assembly's partial name, the type's full name and the
                    // property name; the value of LookupTarget.Value comes back.
                    Assert.Equal("looked up", service.GetPropertyValue("SharedFunctions.Tests", typeof(LookupTarget).FullName, "Value"));
                    Assert.Null(service.GetPropertyValue("", typeof(LookupTarget).FullName, "Value"));
                    // A name found nowhere throws FileNotFoundException instead of returning null.
                    Assert.Throws<FileNotFoundException>(() => service.LoadWithPartialName("Missing"));
                });
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                // The recursive delete also removes the "Assemblies" subfolder and the copies in
                // it.
                Directory.Delete(folder, true);
            }
            // Polls ServiceLocatorFactory up to 100 times, 100 ms apart, until it reports every
            // locator cleaned up.
            Assert.True(TestEnvironment.WaitCleanedUp());
        }
    }

    public class LocalizationTests
    {
        [Fact]
        public void ResourceFileProviderGivesTextsInItsCultureAndTellsOfChanges()
        {
            TestThread.Run(() =>
            {
                // The invariant UI culture makes the neutral TestTexts resources answer first.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
                var provider = new ResourceFileProvider();
                var changes = 0;
                provider.CultureChanged += (s, e) => changes++;
                // Without a key, the resources are registered under the type's full name, which
                // the lookups below pass as the base key.
                provider.RegisterResources(typeof(TestTexts));
                provider.RegisterResources("labels", typeof(ExceptionStringTable));
                // First registrations under new keys raise no CultureChanged.
                Assert.Equal(0, changes);

                Assert.Equal("Hello", provider.GetString("Greeting", typeof(TestTexts).FullName));
                Assert.Equal("Hello", provider.GetValue("Greeting", typeof(TestTexts).FullName));
                // A missing key comes back wrapped in ¿ marks from GetString.
                Assert.Equal("¿Missing¿", provider.GetString("Missing", typeof(TestTexts).FullName));
                // GetValue on an unregistered base key returns null.
                Assert.Null(provider.GetValue("Greeting", "unregistered"));
                Assert.Equal("Allgemeines", provider.GetString("Caption_General", "labels"));

                // Registering again under an existing key replaces its resources and raises
                // CultureChanged once.
                provider.RegisterResources("labels", typeof(TestTexts));
                Assert.Equal(1, changes);
                Assert.Equal("Hello", provider.GetString("Greeting", "labels"));

                var german = new CultureInfo("de");
                provider.CurrentUICulture = german;
                Assert.Equal(2, changes);
                Assert.Equal("de", provider.CurrentUICulture.Name);
                Assert.Equal("Hallo", provider.GetString("Greeting", "labels"));
                // Setting the same culture again raises no event, so the count stays at 2.
                provider.CurrentUICulture = german;
                Assert.Equal(2, changes);

                // Contexts without their own base key fall back to DefaultLabelBaseKey, which now
                // points at TestTexts.
                provider.DefaultLabelBaseKey = "labels";
                provider.DefineLabelBaseKey("Dialog", typeof(TestTexts).FullName);
                Assert.Equal("Dialog name", provider.GetLabel("Name", "Dialog"));
                Assert.Equal("Other", provider.GetLabel("Other", "Dialog"));
                Assert.Equal("Name", provider.GetLabel("Name", "Unknown"));
                // A label found nowhere comes back as its name with "_Label" added, inside ¿
                // marks.
                Assert.Equal("¿Missing_Label¿", provider.GetLabel("Missing", "Unknown"));
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            });
        }

        [Fact]
        public void MakeResourceKeyReplacesSeparatorsAndPrefixesDigits()
        {
            // A leading digit gets an underscore prefix and each space becomes an underscore: "3D
            // Ansicht" gives "_3D_Ansicht".
            Assert.Equal("_3D_Ansicht", LocalizationHelper.MakeResourceKey("3D Ansicht"));
            // Each of / + ( ) - , space > < . [ ] § becomes a single underscore.
            Assert.Equal("a_b_c_d_e_f_g_h_i_j_k_l_m_n", LocalizationHelper.MakeResourceKey("a/b+c(d)e-f,g h>i<j.k[l]m§n"));
            Assert.Equal("Plain", LocalizationHelper.MakeResourceKey("Plain"));
        }
    }
}
