using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    // ***********************************************************************
    /// <summary>
    /// Defines the objects delete status.
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum DeleteStatus
    { 
        /// <summary>
        /// Object has no delete status
        /// </summary>
        /// <example>Record is still valid (in use).</example> 
        None = 0
        ,


        /// <summary>
        /// Object has been moved to the records storage.
        /// </summary>
        /// <example>Record has been moved to the records storage.</example> 
        RecycleBin = 1 << 0

        /// <summary>
        /// Object was deleted on source.
        /// </summary>
        /// <example>Record does not exist at all (was completely deleted).</example>
        , Deleted = 1 << 1
    }
} 
