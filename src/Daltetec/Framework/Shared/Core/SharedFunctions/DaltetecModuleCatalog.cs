/*
 * Builds the module catalog by inspecting module assemblies inside a separate application domain,
 * which is unloaded once discovery ends. InnerLoad checks the module folder and its XML file list,
 * then creates the child domain. It then creates an InnerModuleInfoLoader inside that domain and
 * talks to it through a proxy. The loader gets the parent's loaded assembly paths plus the file
 * names chosen for the client or server side. It loads each listed file reflection-only and turns
 * every concrete IModule type into an ExtendedModuleInfo built from its attributes. The resulting
 * array comes back to the parent and is added to Items before the child domain is unloaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Modularity;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// Module catalog that discovers Prism modules for either the client or the server side,
    /// reading the allowed file names from Daltetec-Rewe.xml in the module folder.
    /// </summary>
    public class DaltetecModuleCatalog : ModuleCatalog
    {
        #region Fields.

        /// <summary>
        /// Side chosen in the constructor, always Client or Server. It selects which XML entries
        /// GetFileNames keeps and is handed to the loader in the child domain.
        /// </summary>
        private AssemblyLocations _AssemblyLocations;
        /// <summary>
        /// Not validated on construction; InnerLoad checks that it is non-empty and exists when the
        /// catalog loads.
        /// </summary>
        private string _ModulePath;
        /// <summary>
        /// Set by InnerLoad before GetFileNames reads it, so GetFileNames is only usable after
        /// InnerLoad has reached that point.
        /// </summary>
        private string _ReweXmlFileName;

        #endregion Fields.

        #region Methods.

        /// <summary>
        /// Creates the discovery domain with a copy of the parent's evidence and setup. Overriders
        /// must return a domain that can host InnerModuleInfoLoader, since InnerLoad creates the
        /// loader in it and unloads it afterwards.
        /// </summary>
        protected virtual AppDomain BuildChildDomain(AppDomain parentDomain)
        {
            if (parentDomain == null)
            {
                throw new ArgumentNullException("parentDomain");
            }

            var evidence = new System.Security.Policy.Evidence(parentDomain.Evidence);
            var setup = parentDomain.SetupInformation;
            // Adds the Assemblies subfolder of the application base to probing in the child
            // domain. This lets references resolve from there as well.
            setup.PrivateBinPath = "Assemblies";
            return AppDomain.CreateDomain("DiscoveryRegion", evidence, setup);
        }

        #endregion Methods.
        #region Constructors.

        public DaltetecModuleCatalog(string modulePath, AssemblyLocations assemblyLocations)
        {
            // Rejects every other value, such as None or Shared. GetFileNames maps anything that
            // is not Client to SERVER, so it relies on this check.
            if (assemblyLocations != AssemblyLocations.Client && assemblyLocations != AssemblyLocations.Server)
            {
                throw new ArgumentException($"Parameter {nameof(assemblyLocations)} must be either Client or Server. Shared or None are not allowed.", nameof(assemblyLocations));
            }

            _ModulePath = modulePath;
            _AssemblyLocations = assemblyLocations;
        }

        #endregion Constructors.

        #region Properties.

        public IEnumerable<ExtendedModuleInfo> ModuleServiceContractInfos
        {
            // Other ModuleInfo instances that reach Items by another route are skipped, because
            // only ExtendedModuleInfo carries service contracts.
            get { return Items.OfType<ExtendedModuleInfo>(); }
        }

        #endregion Properties.

        #region Nested Types.

        /// <summary>
        /// Derives from MarshalByRefObject so the instance stays in the child domain and the parent
        /// calls it through a proxy. Everything it loads reflection-only therefore lives and dies
        /// with that domain.
        /// </summary>
        private class InnerModuleInfoLoader : MarshalByRefObject
        {
            #region Fields.

            private AssemblyLocations _AssemblyLocations;
            /// <summary>
            /// File names from the XML list, relative to the module folder. LoadAssemblies sets it,
            /// and GetLoadedModuleInfos needs it non-null.
            /// </summary>
            private List<string> _DaltetecAssemblies;

            #endregion Fields.

            #region Constructors.

            public InnerModuleInfoLoader(AssemblyLocations assemblyLocations)
            {
                _AssemblyLocations = assemblyLocations;
            }

            #endregion Constructors.

            #region Methods.

            /// <summary>
            /// The defaults are the type's simple name and WhenAvailable. Ref is the assembly's
            /// CodeBase, so the module is later located by the file it was discovered in.
            /// </summary>
            private ExtendedModuleInfo CreateExtendedModuleInfo(Type type)
            {
                var moduleName         = type.Name;
                var onDemand           = false;
                var moduleDependencies = new List<string>();
                var moduleServices     = new List<ModuleServiceContractInfo>();

                // Types from the reflection-only context cannot create attribute instances, so
                // attributes are read as CustomAttributeData. They are matched by full type name,
                // because the reflection-only attribute type is a different Type object from
                // typeof(ModuleAttribute).
                var moduleAttribute = CustomAttributeData.GetCustomAttributes(type)
                                                         .FirstOrDefault(
                                                             cad => cad.Constructor.DeclaringType.FullName
                                                                 == typeof(ModuleAttribute).FullName);

                if (moduleAttribute != null)
                {
                    // Named arguments are applied in order, so the later of OnDemand and
                    // StartupLoaded wins. For example, [Module(StartupLoaded = false)] gives
                    // onDemand true and hence InitializationMode.OnDemand.
                    foreach (var namedArgument in moduleAttribute.NamedArguments)
                    {
                        switch (namedArgument.MemberInfo.Name)
                        {
                            case "ModuleName":
                                moduleName = (string)namedArgument.TypedValue.Value;
                                break;
                            case "OnDemand":
                                onDemand = (bool)namedArgument.TypedValue.Value;
                                break;
                            case "StartupLoaded":
                                onDemand = !(bool)namedArgument.TypedValue.Value;
                                break;
                        }
                    }
                }

                var dependencyAttributes = CustomAttributeData.GetCustomAttributes(type)
                                                          .Where(
                                                              cad => cad.Constructor.DeclaringType.FullName
                                                                  == typeof(ModuleDependencyAttribute).FullName);

                foreach (var customAttributeData in dependencyAttributes)
                {
                    // Only the first constructor argument is read from each dependency attribute;
                    // it is taken as the dependent module's name.
                    var arg = customAttributeData.ConstructorArguments[0];
                    moduleDependencies.Add((string)arg.Value);
                }

                var serviceContractAttributes = CustomAttributeData.GetCustomAttributes(type)
                                                                        .Where(
                                                                            cad => cad.Constructor.DeclaringType.FullName
                                                                                == typeof(ModuleServiceContractAttribute).FullName);

                // One ModuleServiceContractInfo is produced per attribute, so a class with two
                // ModuleServiceContract attributes reports two service contracts.
                foreach (var customAttributeData in serviceContractAttributes)
                {
                    var serviceContract = new ModuleServiceContractInfo();
                    foreach (var argument in customAttributeData.ConstructorArguments)
                    {
                        // Each argument is told apart by its type name. Every argument that is not
                        // a ModuleServiceKind is taken to be the service interface Type.
                        if (typeof(ModuleServiceKind).FullName == argument.ArgumentType.FullName)
                        {
                            serviceContract.Kind = (ModuleServiceKind)argument.Value;
                        }
                        else
                        {
                            serviceContract.ServiceInterface = (Type)argument.Value;
                        }
                    }

                    moduleServices.Add(serviceContract);
                }


                return new ExtendedModuleInfo(
                    moduleName,
                    type.AssemblyQualifiedName,
                    onDemand ? InitializationMode.OnDemand : InitializationMode.WhenAvailable,
                    type.Assembly.CodeBase,
                    moduleServices.ToArray(),
                    moduleDependencies.ToArray());
            }

            /// <summary>
            /// Lists modules from the configured file list. LoadAssemblies must be called first so
            /// that _DaltetecAssemblies is set and IModule is already in the reflection-only context.
            /// </summary>
            internal ExtendedModuleInfo[] GetExtendedModuleInfo(string path)
            {
                var directory = new DirectoryInfo(path);

                // The handler captures the module folder so dependencies of the module files can
                // be found next to them while they are inspected.
                ResolveEventHandler reflectionOnlyResolveHandler = (sender, args) => OnReflectionOnlyResolve(args, directory);

                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += reflectionOnlyResolveHandler;

                var reflectionOnlyAssemblies = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies();
                // IModule must be looked up among the reflection-only assemblies, since
                // typeof(IModule) lives in the execution context and IsAssignableFrom would never
                // match reflection-only types against it. First throws if LoadAssemblies did not
                // bring its assembly into that context.
                var iModuleType = reflectionOnlyAssemblies.First(
                    asm => asm.FullName == typeof(IModule).Assembly.FullName).GetType(typeof(IModule).FullName);

                // ToArray forces the lazy iterator to run now, while the resolve handler is still
                // attached. Without it, loading would be deferred past the handler's removal and
                // past the domain boundary.
                var loadedModuleInfos = GetLoadedModuleInfos(directory, iModuleType, reflectionOnlyAssemblies).ToArray();
                
                AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= reflectionOnlyResolveHandler;

                return loadedModuleInfos;
            }

            /// <summary>
            /// Iterator that reflection-only loads each configured file from the module folder and
            /// yields one ExtendedModuleInfo per concrete IModule implementation. A file that
            /// cannot be loaded stops the enumeration with that exception.
            /// </summary>
            private IEnumerable<ExtendedModuleInfo> GetLoadedModuleInfos(
                DirectoryInfo directory,
                Type iModuleType,
                Assembly[] reflectionOnlyAssemblies)
            {
                foreach (var daltetecAssemblyName in _DaltetecAssemblies)
                {
                    var filePath = Path.Combine(directory.FullName, daltetecAssemblyName);
                    var assembly = Assembly.ReflectionOnlyLoadFrom(filePath);
                    // Interfaces count as abstract, so an interface that extends IModule is
                    // skipped together with IModule itself and abstract base classes.
                    var moduleInfos = assembly.GetExportedTypes()
                                              .Where(iModuleType.IsAssignableFrom)
                                              .Where(t => t != iModuleType)
                                              .Where(t => !t.IsAbstract)
                                              .Select(type => this.CreateExtendedModuleInfo(type));

                    foreach (var moduleInfo in moduleInfos)
                    {
                        yield return moduleInfo;
                    }
                }
            }

            private IEnumerable<ExtendedModuleInfo> GetNotAlreadyLoadedModuleInfos(
                DirectoryInfo directory,
                Type iModuleType,
                Assembly[] reflectionOnlyAssemblies)
            {
                var alreadyLoadedAssemblies = new Dictionary<Assembly, AssemblyName>();

                reflectionOnlyAssemblies.AllExecute(a => alreadyLoadedAssemblies.Add(a, a.GetName()));

                var files = directory.GetFiles("*.dll")
                                     .Where(
                                         file
                                         =>
                                         alreadyLoadedAssemblies.Keys.FirstOrDefault(
                                             assembly =>
                                             String.Compare(
                                                 Path.GetFileName(assembly.Location),
                                                 file.Name,
                                                 StringComparison.OrdinalIgnoreCase) == 0) == null);

                var ignoreList = new Dictionary<string, string>();

                using (var assemblyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(GetType().Namespace + ".AssembliesToIgnore.txt"))
                {
                    if (assemblyStream != null)
                    {
                        var streamReader = new StreamReader(assemblyStream);
                        string text = streamReader.ReadToEnd();

                        text.Split(new[] {Environment.NewLine},
                                   StringSplitOptions.RemoveEmptyEntries).AllExecute(a => ignoreList.Add(a, a));

                    }
                }

                foreach (var file in files)
                {
                    Assembly assembly = null;
                    AssemblyLocations assemblyLocations = AssemblyLocations.None;

                    if (!ignoreList.ContainsKey(file.Name.ToLower()))
                    {
                        try
                        {
                            assembly = Assembly.ReflectionOnlyLoadFrom(file.FullName);

                            assemblyLocations = GetAssemblyLocations(assembly);

                            var referencedAssemblies = assembly.GetReferencedAssemblies();

                            foreach (var reference in referencedAssemblies)
                            {
                                foreach (var alreadyLoadedAssembly in alreadyLoadedAssemblies.Values)
                                {
                                    if (alreadyLoadedAssembly.Name == reference.Name
                                        && alreadyLoadedAssembly.FullName != reference.FullName)
                                    {
                                        throw new DaltetecIncompatibleAssemblyException(
                                            file.FullName,
                                            reference.FullName,
                                            alreadyLoadedAssembly.FullName);
                                    }
                                }
                            }
                        }
                        catch (TypeLoadException)
                        {
                        }
                        catch (FileNotFoundException)
                        {
                        }
                        catch (BadImageFormatException bife)
                        {
                            Console.WriteLine(@"{0} führt zu BadImageFormatException. Wahrscheinlich keine managed assembly. Bitte auf die Ignoreliste schreiben!!!", bife.FileName);
                        }
                    }

                    if ((assemblyLocations & _AssemblyLocations) == _AssemblyLocations)
                    {
                        var moduleInfos = assembly.GetExportedTypes().Where(iModuleType.IsAssignableFrom).
                            Where(
                            t => t != iModuleType).
                            Where(
                            t => !t.IsAbstract).
                            Select(type => CreateExtendedModuleInfo(type));

                        foreach (var moduleInfo in moduleInfos)
                        {
                            yield return moduleInfo;
                        }
                    }
                }
            }

            /// <summary>
            /// Retrieves the <see cref="AssemblyLocations"/> of an <see cref="Assembly"/>.
            /// </summary>
            /// <param name="assembly"> The assembly. </param>
            /// <returns> An instance of <see cref="AssemblyLocations"/>. </returns>
            /// <remarks>
            /// Gets the <see cref="AssemblyLocations"/> from the 
            /// assembly attribute <see cref="AssemblyLocationsAttribute"/>. 
            /// </remarks>
            private AssemblyLocations GetAssemblyLocations(Assembly assembly)
            {
                foreach (var cad in CustomAttributeData.GetCustomAttributes(assembly))
                {
                    if (cad.Constructor.DeclaringType.FullName == typeof(AssemblyLocationsAttribute).FullName)
                    {
                        var location = (AssemblyLocations)cad.ConstructorArguments.First().Value;
                        return location;
                    }
                }

                return AssemblyLocations.None;
            }

            /// <summary>
            /// Must run before GetExtendedModuleInfo. Preloading the parent's assembly files
            /// reflection-only makes shared types such as IModule and the attribute types resolve
            /// to the same files the parent uses.
            /// </summary>
            internal void LoadAssemblies(IEnumerable<string> assemblies, List<string> daltetecAssemblies)
            {
                _DaltetecAssemblies = daltetecAssemblies;

                foreach (var assemblyPath in assemblies)
                {
                    try
                    {
                        // A path that no longer exists is skipped. Any other load failure
                        // propagates to InnerLoad.
                        Assembly.ReflectionOnlyLoadFrom(assemblyPath);
                    }
                    catch (FileNotFoundException)
                    {
                    }
                }
            }

            /// <summary>
            /// Called when a reflection-only load needs a reference that is not yet in that
            /// context.
            /// </summary>
            private Assembly OnReflectionOnlyResolve(ResolveEventArgs args, DirectoryInfo directory)
            {
                // An identity already in the reflection-only context is reused, matched ignoring
                // case, instead of being loaded a second time.
                var loadedAssembly = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(
                    asm => string.Equals(asm.FullName, args.Name, StringComparison.OrdinalIgnoreCase));
                if (loadedAssembly != null)
                {
                    return loadedAssembly;
                }

                var name          = new AssemblyName(args.Name);
                var dependentFile = Path.Combine(directory.FullName, name.Name + ".dll");

                // If the module folder has no such file, the full display name is handed to normal
                // probing, which also covers the Assemblies private path set on the child domain.
                return File.Exists(dependentFile) 
                    ? Assembly.ReflectionOnlyLoadFrom(dependentFile) 
                    : Assembly.ReflectionOnlyLoad(args.Name);
            }

            #endregion Methods.
        }

        #endregion Nested Types.

        #region Protected Methods.

        /// <summary>
        /// The checks run in order: path given, folder present, XML list present. Only after all of
        /// them pass is the child domain created.
        /// </summary>
        protected override void InnerLoad()
        {
            if (string.IsNullOrEmpty(_ModulePath))
            {
                throw new InvalidOperationException("ModulePathCannotBeNullOrEmpty");
            }

            if (!Directory.Exists(_ModulePath))
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.CurrentUICulture, "DirectoryNotFound {0}", _ModulePath));
            }

            _ReweXmlFileName = Path.Combine(_ModulePath, "Daltetec-Rewe.xml");

            if (!File.Exists(_ReweXmlFileName))
            {
                throw new FileNotFoundException("File not found.", _ReweXmlFileName);
            }

            // Load Module
            LoggingHelper.Write(TraceEventType.Verbose, "Creating discovery domain");

            // create a child domain
            var childDomain = BuildChildDomain(AppDomain.CurrentDomain);

            try
            {
                // Collects file locations of the parent's assemblies so the child can preload
                // them. Dynamic assemblies, recognized by builder type, and assemblies with an
                // empty Location have no file to load, so they are left out.
                var assemblies =
                    AppDomain.CurrentDomain.GetAssemblies().Cast<Assembly>().Where(
                        assembly =>
                        !(assembly is System.Reflection.Emit.AssemblyBuilder)
                        && assembly.GetType().FullName != "System.Reflection.Emit.InternalAssemblyBuilder"
                        && !string.IsNullOrEmpty(assembly.Location)).Select(assembly => assembly.Location).ToList();

                var type = typeof(InnerModuleInfoLoader);
                if (type.Assembly != null)
                {
                    // Creates the loader from the catalog's own assembly file inside the child
                    // domain, passing the chosen side to its constructor. Unwrap returns the proxy
                    // used for the calls below.
                    var loader = (InnerModuleInfoLoader)childDomain.CreateInstanceFrom(
                        type.Assembly.Location,
                        type.FullName,
                        true,
                        BindingFlags.Default,
                        null,
                        new object[] { _AssemblyLocations },
                        null,
                        null).Unwrap();
                    // GetFileNames runs here in the parent domain, and only its resulting list of
                    // names crosses into the child.
                    loader.LoadAssemblies(assemblies, GetFileNames());

                    // The returned ExtendedModuleInfo array crosses back from the child domain.
                    // The finally block unloads the child domain even if loading or discovery
                    // throws.
                    Items.AddRange(loader.GetExtendedModuleInfo(_ModulePath));
                }
            }
            finally
            {
                // Unload the discovery domain
                AppDomain.Unload(childDomain);
            }

            LoggingHelper.Write(TraceEventType.Verbose, "Discovery domain unloaded");
        }

        /// <summary>
        /// Reads the XML list on each call and returns the FileName of every description whose
        /// ModuleLoaderType equals CLIENT or SERVER for this catalog's side.
        /// </summary>
        private List<string> GetFileNames()
        {
            var clientOrServer = _AssemblyLocations == AssemblyLocations.Client ? "CLIENT" : "SERVER";

            var xDocument = XDocument.Load(_ReweXmlFileName);

            // The comparison is case-sensitive and skips descriptions without a ModuleLoaderType.
            // A value of client in lowercase is taken by neither side.
            var requiredDescriptions = from element in xDocument.Elements("ReweFiles").Elements("ReweFileDescription")
                                    where element.Element("ModuleLoaderType") != null && element.Element("ModuleLoaderType").Value == clientOrServer
                                    select element;

            var fileNames = new List<string>();

            // A selected description that lacks a FileName element makes this throw a
            // NullReferenceException.
            fileNames.AddRange(from description in requiredDescriptions select description.Element("FileName").Value);

            return fileNames;
        }

        #endregion
    }
}
