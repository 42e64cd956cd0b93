namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{
    // ***********************************************************************
    /// <summary>
    /// Defines constant values.
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum ModuleServiceKind 
    { 
        /// <summary>
        /// The none
        /// </summary>
        None  = 0,
        /// <summary>
        /// The default
        /// </summary>
        Default = 1 << 0,
        /// <summary>
        /// The duplex
        /// </summary>
        Duplex = 1 << 1,
        /// <summary>
        /// The admin
        /// </summary>
        Admin = 3,
    } 
} 
