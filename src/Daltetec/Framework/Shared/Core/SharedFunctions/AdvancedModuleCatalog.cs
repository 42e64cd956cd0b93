/*
 * Finds module classes (IModule implementations) in the DLL files of the entry assembly's folder
 * and of a configured module folder, without loading them into the running application. InnerLoad
 * creates a temporary child AppDomain and builds an InnerModuleInfoLoader inside it through a
 * proxy. The loader first loads the application's current assemblies for reflection, then scans
 * both folders, and the returned ExtendedModuleInfo items go into the catalog before the domain is
 * unloaded. For each class, the loader reads the module name, startup mode, dependencies and
 * service contracts from attribute data. It keeps only assemblies whose AssemblyLocationsAttribute
 * matches the catalog's Client or Server setting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Policy;
using Microsoft.Practices.Composite;
using Microsoft.Practices.Composite.Modularity;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  /// <summary>
  /// A catalog is built from a module folder and a single location, and its Items are filled once
  /// InnerLoad runs.
  /// </summary>
  public class AdvancedModuleCatalog : ModuleCatalog
  {
    #region private variable declaration, Property
    /// <summary>
    /// Holds only Client or Server, as the constructor enforces. It is passed to the loader and
    /// used there as a bit mask against each assembly's declared locations.
    /// </summary>
    private AssemblyLocations _AssemblyLocations;
    /// <summary>
    /// The second folder scanned, after the entry folder. InnerLoad rejects a null, empty or
    /// nonexistent path.
    /// </summary>
    private string _ModulePath;
    #endregion
    #region protected function call
    /*******************************************************************/
    /// <summary>
    /// Creates the child domain
    /// </summary>
    protected virtual AppDomain BuildChildDomain(AppDomain parentDomain)
    {
      if (parentDomain == null)
      {
        throw new ArgumentNullException("parentDomain");
      }
      // Copies the parent's evidence and setup, so the child domain probes the same base directory
      // and configuration as the application.
      Evidence evidence = new Evidence(parentDomain.Evidence);
      AppDomainSetup setup = parentDomain.SetupInformation;
      return AppDomain.CreateDomain("DiscoveryRegion", evidence, setup);
    }
    #endregion
    #region Constructor
    /*******************************************************************/
    /// <summary>
    /// Initializes a new instance of the <see cref="AdvancedModuleCatalog"/> class.
    /// </summary>
    /// <param name="modulePath">The module path.</param>
    /// <param name="assemblyLocations">The assembly locations.</param>
    public AdvancedModuleCatalog(string modulePath, AssemblyLocations assemblyLocations)
    {
      // Shared and None are rejected, so the mask test in the loader compares against one of the
      // two allowed locations.
      if (assemblyLocations != AssemblyLocations.Client && assemblyLocations != AssemblyLocations.Server)
      {
        throw new ArgumentException("Parameter assemblyLocations must be either Client or Server. Shared or None are not allowed.", "assemblyLocations");
      }
      this._ModulePath = modulePath;
      this._AssemblyLocations = assemblyLocations;
    }
    #endregion
    #region  InnerLoad()
    /*******************************************************************/
    /// <summary>
    /// Loads the catalog from the App.Config should only be called by the Unity Container it is an override from ModuleCatalog 
    /// </summary>
    protected override void InnerLoad()
    {
      if (string.IsNullOrEmpty(this._ModulePath))
        throw new InvalidOperationException("ModulePathCannotBeNullOrEmpty");
      if (!(Directory.Exists(this._ModulePath)))
        throw new InvalidOperationException(string.Format(CultureInfo.CurrentUICulture, "DirectoryNotFound {0}", this._ModulePath));

      LoggingHelper.Write(System.Diagnostics.TraceEventType.Verbose, "Creating discovery domain");
      // Reflection-only loads happen inside this domain, so unloading it in the finally block
      // releases the assemblies and files opened during discovery, even when a scan throws.
      var domain = BuildChildDomain(AppDomain.CurrentDomain);
      try
      {
        var loadedAssemblies = new List<string>();
        // Dynamic assemblies and assemblies without a file location are left out, because
        // ReflectionOnlyLoadFrom needs a path on disk.
        var assembliesLocations = from assembly in AppDomain.CurrentDomain.GetAssemblies().Cast<Assembly>()
                                  where !(assembly is AssemblyBuilder)
                                      && assembly.GetType().FullName != "System.Reflection.Emit.InternalAssemblyBuilder"
                                      && !String.IsNullOrEmpty(assembly.Location)
                                  select assembly.Location;
        loadedAssemblies.AddRange(assembliesLocations);

        var loaderType = typeof(InnerModuleInfoLoader);
        if (loaderType.Assembly != null)
        {
          // The loader derives from MarshalByRefObject, so Unwrap returns a proxy and every later
          // call on loader runs inside the child domain. The catalog's location is passed to the
          // loader's constructor.
          var loader = (InnerModuleInfoLoader)domain.CreateInstanceFrom(loaderType.Assembly.Location, loaderType.FullName, false, BindingFlags.CreateInstance, null, new object[] { _AssemblyLocations }, null, null).Unwrap();
          /***************************************************************************/
          // Modul-Pfad setzen, Zuerst vom ModulePath der vom Framework.App aufgerufenen Library 
          string entryFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
          string moduleFolder = this._ModulePath;
          var moduleInfos = new List<ModuleInfo>();

          // Each folder is scanned only if it exists. The module folder was already checked above,
          // but the entry folder may be missing.
          bool entryFolderExists = Directory.Exists(entryFolder);
          bool moduleFolderExists = Directory.Exists(moduleFolder);
          // The loader knows the application's loaded assemblies before the folders are searched.
          loader.LoadAssemblies(loadedAssemblies);
          if (entryFolderExists)
            moduleInfos.AddRange(loader.GetExtendedModuleInfo(entryFolder));
          // The entry folder is scanned first. Assemblies it loads are then in the reflection-only
          // set, so a DLL with the same file name in the module folder is filtered out and not
          // reported twice.
          if (moduleFolderExists)
            moduleInfos.AddRange(loader.GetExtendedModuleInfo(moduleFolder));
          /***************************************************************************/
          this.Items.AddRange(moduleInfos);
        }
      }
      finally
      {
        AppDomain.Unload(domain);
        LoggingHelper.Write(System.Diagnostics.TraceEventType.Verbose, "Discovery domain unloaded");
      }
    }
    #endregion
    #region Property
    /*******************************************************************/
    /// <summary>
    /// Gets a collection of modules with their associated module service contracts.
    /// </summary>
    public IEnumerable<ExtendedModuleInfo> ModuleServiceContractInfos
    {
      get
      {
        // Filters Items lazily on each enumeration and skips any catalog item that is not an
        // ExtendedModuleInfo.
        foreach (IModuleCatalogItem item in this.Items)
        {
          var extendedModuleInfo = item as ExtendedModuleInfo;

          if (extendedModuleInfo != null)
          {
            yield return extendedModuleInfo;
          }
        }
      }
    }
    #endregion
    #region Private Class
    /// <remarks>
    /// Inherits from MarshalByRefObject
    /// </remarks>
    /*******************************************************************/
    // Klasse für die Assembly - Discovery 
    private class InnerModuleInfoLoader : MarshalByRefObject
    {
      /// <summary>
      /// Copy of the catalog's location, used as the mask in GetNotAlreadyLoadedModuleInfos.
      /// </summary>
      private AssemblyLocations _AssemblyLocations;
      public InnerModuleInfoLoader(AssemblyLocations assemblyLocations)
      {
        this._AssemblyLocations = assemblyLocations;
      }
      
      // Für die Modul - Discovery
      private ExtendedModuleInfo CreateExtendedModuleInfo(Type type)
      {
        // Without a ModuleAttribute or a ModuleName argument, the class name becomes the module
        // name and the module loads when available.
        string moduleName = type.Name;
        bool onDemand = false;

        // Types are loaded reflection-only, so their attributes cannot be instantiated.
        // CustomAttributeData is read instead and matched by full type name, because the
        // reflection-only attribute type is not the same Type object as typeof(ModuleAttribute).
        var moduleAttribute = CustomAttributeData.GetCustomAttributes(type).FirstOrDefault(cad => cad.Constructor.DeclaringType.FullName == typeof(ModuleAttribute).FullName);

        if (moduleAttribute != null)
        {
          // Later named arguments override earlier ones. OnDemand sets the flag directly and
          // StartupLoaded sets its inverse, so StartupLoaded = true yields WhenAvailable.
          foreach (CustomAttributeNamedArgument namedArgument in moduleAttribute.NamedArguments)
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

        var dependsOn = new List<string>();
        foreach (CustomAttributeData cad in CustomAttributeData.GetCustomAttributes(type).Where(cad => cad.Constructor.DeclaringType.FullName == typeof(ModuleDependencyAttribute).FullName))
        {
          // Adds one entry per ModuleDependencyAttribute, taking its first constructor argument as
          // the name of the module depended on.
          CustomAttributeTypedArgument value = cad.ConstructorArguments[0];
          dependsOn.Add((string)value.Value);
        }
        /*******************************************************************/
        // Suchen nach dem benutzerdefinierten ModuleServiceContractAttribute. Siehe dazu auch die ModuleServiceContractInfos-Property
        var serviceContracts = new List<ModuleServiceContractInfo>();

        foreach (CustomAttributeData cad in CustomAttributeData.GetCustomAttributes(type).Where(cad => cad.Constructor.DeclaringType.FullName == typeof(ModuleServiceContractAttribute).FullName))
        {
          ModuleServiceContractInfo serviceContract = new ModuleServiceContractInfo();

          // Arguments are told apart by type. One of type ModuleServiceKind sets Kind; any other
          // is cast to Type and becomes the service interface.
          foreach (CustomAttributeTypedArgument arg in cad.ConstructorArguments)
          {
            if (typeof(ModuleServiceKind).FullName == arg.ArgumentType.FullName)
            {
              serviceContract.Kind = (ModuleServiceKind)arg.Value;
            }
            else
            {
              serviceContract.ServiceInterface = (Type)arg.Value;
            }
          }

          serviceContracts.Add(serviceContract);
        }
        // Records the type's assembly-qualified name and its assembly's CodeBase, and maps the
        // onDemand flag to OnDemand or WhenAvailable.
        return new ExtendedModuleInfo(moduleName, type.AssemblyQualifiedName, onDemand ? InitializationMode.OnDemand : InitializationMode.WhenAvailable, type.Assembly.CodeBase, serviceContracts.ToArray(), dependsOn.ToArray());
      }
      /*******************************************************************/
      // Feststellen der Modul -Module 
      internal ExtendedModuleInfo[] GetExtendedModuleInfo(string path)
      {
        var directory = new DirectoryInfo(path);

        // Event-handler for resolving External Assembly
        var resolveEventHandler = new ResolveEventHandler((sender, args) => OnReflectionOnlyResolve(args, directory));

        // The handler is attached only for this scan, so the dependencies of the scanned DLLs can
        // be resolved from this directory.
        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += resolveEventHandler;

        // ReflectionOnlyLoad...
        var alreadyLoadedAssemblies = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies();
        // Takes IModule from the reflection-only copy of its assembly, which LoadAssemblies loaded
        // earlier, because IsAssignableFrom matches only types from the same load context. First
        // throws if that assembly is not there.
        var iModuleType = alreadyLoadedAssemblies.First(asm => asm.FullName == typeof(IModule).Assembly.FullName).GetType(typeof(IModule).FullName);
        // ToArray forces the lazy iterator to run now, while the resolve handler is still
        // attached.
        var modules = GetNotAlreadyLoadedModuleInfos(directory, iModuleType, alreadyLoadedAssemblies).ToArray();

        AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve -= resolveEventHandler;

        return modules;
      }
      /*******************************************************************/
      private IEnumerable<ExtendedModuleInfo> GetNotAlreadyLoadedModuleInfos(DirectoryInfo directory, Type iModuleType, Assembly[] reflectionOnlyGetAssemblies)
      {
        // Maps each reflection-only assembly to its name, so that references can be compared by
        // simple name and by full name below.
        var alreadyLoadedAssemblies = new Dictionary<Assembly, AssemblyName>();
        // Aufnehmen Assembly nach dem FullName
        reflectionOnlyGetAssemblies.AllExecute(a => alreadyLoadedAssemblies.Add(a, a.GetName()));

        // Skips any DLL whose file name equals, ignoring case, the file name of an assembly
        // already loaded for reflection. The query is lazy and runs during the foreach.
        var filteredFiles = directory.GetFiles("*.dll").Where(file => alreadyLoadedAssemblies.Keys.FirstOrDefault(assembly => String.Compare(Path.GetFileName(assembly.Location), file.Name, StringComparison.OrdinalIgnoreCase) == 0) == null);
        // eine Dictionary zum Suchen der bekannten Namen der Assembly-Dateien
        Dictionary<string, string> ignoreList = new Dictionary<string, string>();
        // An optional embedded resource in the loader's namespace lists DLL file names to skip,
        // one per line. Without it, no file is ignored.
        var ignoreListResourceName = this.GetType().Namespace + ".AssembliesToIgnore.txt";
        using (Stream ignoreListStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ignoreListResourceName))
        {
          if (ignoreListStream != null)
          {
            StreamReader reader = new StreamReader(ignoreListStream);
            string text = reader.ReadToEnd();
            text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).AllExecute(a => ignoreList.Add(a, a));
          }
        }
        foreach (FileInfo file in filteredFiles)
        {
          Assembly assembly = null;
          // Stays None, and assembly stays null, when a file is ignored or its load throws one of
          // the caught exceptions.
          AssemblyLocations assemblyLocation = AssemblyLocations.None;
          // Überprüfen, ob das Assembly Sinn macht
          if (!ignoreList.ContainsKey(file.Name.ToLower()))
          {
            try
            {
              // Assembly load
              assembly = Assembly.ReflectionOnlyLoadFrom(file.FullName);
              // Feststellen der Dll. location
              assemblyLocation = GetAssemblyLocations(assembly);
              // Aktuell benötigte Assemblies, die dieses Modul hat
              AssemblyName[] referencedAssemblies = assembly.GetReferencedAssemblies();
              foreach (AssemblyName reference in referencedAssemblies)
              {
                foreach (AssemblyName alreadyLoaded in alreadyLoadedAssemblies.Values)
                {
                  // A reference whose simple name matches a loaded assembly but whose full name
                  // differs raises the incompatible-assembly exception for this file. For example,
                  // this happens when the file references version 1.0 while 2.0 is loaded.
                  if (alreadyLoaded.Name == reference.Name
                    && alreadyLoaded.FullName != reference.FullName)
                  {
                    // assembly has wrong version
                    throw new DaltetecIncompatibleAssemblyException(file.FullName, reference.FullName, alreadyLoaded.FullName);
                  }
                }
              }
            }
            // Alle Assemblies, die keine UI Assemblies sind, müssen wir ignorieren
            catch (TypeLoadException)
            { }
            catch (FileNotFoundException)
            { }
            catch (BadImageFormatException bife)
            {
              // Unmanaged DLLs end up here, and the message asks for the file to be added to the
              // ignore list.
              Console.WriteLine("{0} führt zu BadImageFormatException. Wahrscheinlich keine managed assembly. Bitte auf die Ignoreliste schreiben!!!", bife.FileName);
            }
          }
          // Keeps the file only when its declared location bits include every bit of the catalog's
          // location, checked with a bitwise AND.
          if ((assemblyLocation & _AssemblyLocations) == _AssemblyLocations)
          {
            // Uses exported types only. The IModule interface itself and abstract types, which
            // include interfaces, are excluded.
            var exportedTypes = from t in assembly.GetExportedTypes()
                                where iModuleType.IsAssignableFrom(t)
                                      && (t != iModuleType)
                                      && !t.IsAbstract
                                select t;

            foreach (Type type in exportedTypes)
            {
              // Yielded one at a time, so attribute data is read while the caller consumes the
              // iterator.
              yield return CreateExtendedModuleInfo(type);
            }
          }
        }
      }
      /*******************************************************************/
      /// <summary>
      /// Feststellung, ob eine Assemble für welche Location in Erfrage kommt
      /// </summary>
      /// <param name="assembly">The assembly.</param>
      private AssemblyLocations GetAssemblyLocations(Assembly assembly)
      {
        // Returns the first constructor argument of AssemblyLocationsAttribute, found by full type
        // name because the assembly is reflection-only. Returns None when the attribute is absent.
        foreach (CustomAttributeData data in CustomAttributeData.GetCustomAttributes(assembly))
        {
          if (data.Constructor.DeclaringType.FullName == typeof(AssemblyLocationsAttribute).FullName)
          {
            var locations = (AssemblyLocations)data.ConstructorArguments.First().Value;
            return locations;
          }
        }

        return AssemblyLocations.None;
      }
      /*******************************************************************/
      /// <summary>
      /// Loads the given assemblies into the InnerModuleInfoLoader context.
      /// </summary>
      internal void LoadAssemblies(IEnumerable<string> assemblies)
      {
        // Loads these paths for reflection, so the scan can compare references against them and
        // find IModule.
        foreach (string assemblyPath in assemblies)
        {
          try
          {
            //cannot use LoadFrom as its DLL based dependency resolution will not work and will always fail
            Assembly.ReflectionOnlyLoadFrom(assemblyPath);
          }
          catch (FileNotFoundException)
          {
            //if an assembly file cannot be found then ignore it an move onto the next one.
          }
          catch (FileLoadException)
          {
            //an assembly of the same identity is already loaded from another location.
          }
        }
      }
      /*******************************************************************/
      /// <summary>
      /// Called when resolving a reflection only assembly
      /// </summary>
      private Assembly OnReflectionOnlyResolve(ResolveEventArgs args, DirectoryInfo directory)
      {
        // Resolves in this order: an assembly already loaded for reflection with the same full
        // name, ignoring case; then <simple name>.dll in the scanned directory; then
        // ReflectionOnlyLoad by display name.
        Assembly loadedAssembly = AppDomain.CurrentDomain.ReflectionOnlyGetAssemblies().FirstOrDefault(asm => String.Equals(asm.FullName, args.Name, StringComparison.OrdinalIgnoreCase));
        if (loadedAssembly != null)
        {
          return loadedAssembly;
        }

        AssemblyName assemblyName = new AssemblyName(args.Name);
        string dependentAssemblyFilename = Path.Combine(directory.FullName, assemblyName.Name + ".dll");

        // In the path?
        if (File.Exists(dependentAssemblyFilename))
        {
          return Assembly.ReflectionOnlyLoadFrom(dependentAssemblyFilename);
        }
        return Assembly.ReflectionOnlyLoad(args.Name);
      }
    }
    #endregion
  }

}
