/*
 * Resolves an assembly from a short name. It first looks in a lookup table deserialized from the
 * XML text in ExceptionStringTable.AssemblyLookupTable. Without a table entry it probes for files
 * in the working directory and in its Assemblies subfolder. GetPropertyValue uses that lookup to
 * read a static property from a type in the resolved assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.ServiceLocation;
using Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions;
using Daltetec.Framework.Shared.Core.SharedFunctions.Xml;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    [AutomaticLifetime(LifetimePolicy.ContainerControlled)]
    public class AssemblyLookupService
    {
        #region Fields.

        /// <summary>
        /// Stays null until LookupTable is first read; later calls reuse the parsed table instead
        /// of deserializing the XML again.
        /// </summary>
        private AssemblyLookupTable _LookupTable;
        private IServiceLocator     _ServiceLocator;

        #endregion Fields.

        #region Constructors.

        public AssemblyLookupService(IServiceLocator serviceLocator)
        {
            _ServiceLocator = serviceLocator;
        }

        #endregion Constructors.

        #region Properties.

        private AssemblyLookupTable LookupTable
        {
            get
            {
                if (_LookupTable == null)
                {
                    _LookupTable =
                        CoreHelper.DeserializeXml<AssemblyLookupTable>(ExceptionStringTable.AssemblyLookupTable);
                }

                return _LookupTable;
            }
        }

        #endregion Properties.

        #region Public Methods.

        public Assembly LoadWithPartialName(string partialName)
        {
            if (string.IsNullOrEmpty(partialName))
            {
                return null;
            }

            // PartialName is compared ignoring case. The first match wins, so a duplicate entry
            // further down is never used.
            var entry = LookupTable.Items.FirstOrDefault(
                e => e.PartialName.Equals(partialName, StringComparison.InvariantCultureIgnoreCase));

            if (entry != null)
            {
                // we've got an entry in our mapping table. Use it.
                switch (entry.Kind)
                {
                    case AssemblyLookupKind.Load:
                        return Assembly.Load(entry.FullName);
                    case AssemblyLookupKind.LoadFrom:
                        // A relative path resolves against the current working directory, so for a
                        // PartialName of Foo.Bar this checks Foo.Bar.dll there first.
                        if (File.Exists(entry.PartialName + ".dll"))
                        {
                            return Assembly.LoadFrom(entry.PartialName + ".dll");
                        }

                        // GetDirectoryName of Foo.Bar.dll is empty, so this becomes
                        // Assemblies\Foo.Bar.dll. It is loaded without an existence check, so a
                        // missing file surfaces as the exception from LoadFrom.
                        return Assembly.LoadFrom(
                            Path.Combine(
                                Path.GetDirectoryName(entry.PartialName + ".dll"),
                                "Assemblies",
                                Path.GetFileName(entry.PartialName + ".dll")));
                    default:
                        throw new InvalidOperationException(
                            "AssemblyLookupTable has invalid entry for " + partialName);
                }
            }

            // old fashion way...
            var fileName = partialName + ".dll";
            // The fallback probes name.dll, then the Assemblies subfolder, and finally name.exe,
            // which LoadFrom throws on if it is missing too.
            if (File.Exists(fileName))
            {
                return Assembly.LoadFrom(fileName);
            }

            if(File.Exists(Path.Combine(Path.GetDirectoryName(fileName), "Assemblies", Path.GetFileName(fileName))))
            {
                return Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(fileName), "Assemblies", Path.GetFileName(fileName)));
            }

            return Assembly.LoadFrom(partialName + ".exe");
        }

        /// <summary>
        /// GetValue gets no instance, so only a static property can be read. Only an empty assembly
        /// name yields null; a type or property that is not found ends in a NullReferenceException.
        /// </summary>
        public object GetPropertyValue(string partialAssemblyName, string typeName, string propertyName)
        {
            var assembly = LoadWithPartialName(partialAssemblyName);

            if (assembly != null)
            {
                return assembly.GetType(typeName).GetProperty(propertyName).GetValue(null, null);
            }

            return null;
        }

        #endregion Methods.
    }
}
