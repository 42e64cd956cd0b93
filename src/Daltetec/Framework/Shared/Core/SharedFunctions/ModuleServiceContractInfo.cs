/*
 * Serializable pair of a service interface type and its kind, filled during module discovery from
 * attribute arguments.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    [Serializable]
    public class ModuleServiceContractInfo
    {
        #region Properties.

        public Type ServiceInterface { get; set; }

        public ModuleServiceKind Kind { get; set; }

        #endregion Properties.
    }
}
