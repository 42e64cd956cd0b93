/*
 * Marks an assembly with the locations it belongs to. AdvancedModuleCatalog reads the constructor
 * argument through attribute data and scans only assemblies whose locations cover the catalog's.
 */
using System;
using System.Reflection;
using System.Security;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  /// <summary>
  /// ein benutzerdefinierter Assembly Attribute
  /// </summary>
  /*******************************************************************/
  [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false)]
  public sealed class AssemblyLocationsAttribute : Attribute
  {
    private AssemblyLocations _Locations;

    public AssemblyLocations Locations
    {
      get
      {
        return this._Locations;
      }
    }

    public AssemblyLocationsAttribute(AssemblyLocations locations)
    {
      this._Locations = locations;
    }
  }

}
