using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// Attribute to decorate a Module (Class) with WCF Service Contract
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleServiceContractAttribute : Attribute
    {
        #region Properties.

        /// <summary>
        /// Read by the catalog through CustomAttributeData, so the constructor argument order
        /// matters.
        /// </summary>
        public Type ServiceInterface { get; private set; }

        /// <summary>
        /// The kind oOf the Service
        /// </summary>
        /// <remarks>
        /// For C/S Applications use ModuleServiceKind.Inprocess
        /// For N-Tier Applications use ModuleServiceKind.Default
        /// </remarks>
        public ModuleServiceKind Kind { get; private set; }

        #endregion Properties.
        #region Constructors.

        /// <summary>
        /// Create a new instance of Service Contract for Module Activation
        /// </summary>
        /// <param name="serviceInterface">The type of the service interface</param>
        /// <param name="kind">The kind oOf the service <see cref="ModuleServiceKind">ModuleServiceKind</see> </param>
        /// <remarks>
        /// For C/S Applications use ModuleServiceKind.Inprocess
        /// For N-Tier Applications use ModuleServiceKind.Default
        /// </remarks>
        public ModuleServiceContractAttribute(Type serviceInterface, ModuleServiceKind kind)
        {
            // The catalog picks out kind by its type, so any other constructor argument is read as
            // the interface.
            this.ServiceInterface = serviceInterface;
            this.Kind = kind;
        }

        #endregion Constructors.
    }
}
