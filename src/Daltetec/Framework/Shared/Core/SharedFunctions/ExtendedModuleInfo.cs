/*
 * Module description that adds the module's service contracts to the base module info and sets its
 * initialization mode and location from the constructor arguments. It is serializable so discovery
 * can return it from another application domain.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Composite.Modularity;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    [Serializable]
    public class ExtendedModuleInfo : ModuleInfo
    {
        #region Constructors.

        public ExtendedModuleInfo(
            string name,
            string type,
            InitializationMode initializationMode,
            string locationRef,
            ModuleServiceContractInfo[] serviceContractInfos,
            string[] dependsOn)
            : base(name, type, dependsOn)
        {
            ServiceContractInfos = serviceContractInfos;
            InitializationMode   = initializationMode;
            Ref                  = locationRef;
        }

        public IEnumerable<ModuleServiceContractInfo> ServiceContractInfos { get; private set; }

        #endregion Constructors.
    }
}
