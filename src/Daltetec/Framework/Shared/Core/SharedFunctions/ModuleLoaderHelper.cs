/*
 * Builds a module catalog rooted at this assembly's folder plus the given assembly locations, and
 * returns it already loaded.
 */
using System.IO;
using Microsoft.Practices.Composite.Modularity;


namespace Daltetec.Framework.Shared.Core.SharedFunctions
{

  public static class ModuleLoaderHelper
  {
  

    public static IModuleCatalog LoadModules(AssemblyLocations assemblyLocations)
    {
      // Uses this assembly's own file folder, not the current working directory.
      string applicationFilePathFolder = Path.GetDirectoryName(typeof(ModuleLoaderHelper).Assembly.Location);

      DaltetecModuleCatalog catalog = new DaltetecModuleCatalog(applicationFilePathFolder, assemblyLocations);
      //load up all the modules in the bin folder
      catalog.Load();

      return catalog;
    }
  }
}
