using System; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{
    // ***********************************************************************
    /// <summary>
    /// Defines well known ExceptionManagerSection policies. This enumeration can be resolved back to the string policy name defined in configuration using PoliciesExtensions.
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum ExceptionPolicy
    { 
        /// <summary>
        /// The none
        /// </summary>
        None = 0,
        /// <summary>
        /// The general unhandled exception policy
        /// </summary>
        Unhandled = 1,

        /// <summary>
        /// The general exception policy
        /// </summary>
        General = 2,

        /// <summary>
        /// The logon exception policy
        /// </summary>        
        Logon = 3,
        /// <summary>
        /// The ignore exception
        /// </summary>
        IgnoreException = 4
    } 
} 
