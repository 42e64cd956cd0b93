using System; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    // ***********************************************************************
    /// <summary>
    /// Defines definable application's assembly locations.
    /// </summary>
    [Flags]
    public enum AssemblyLocations
    { 
        /// <summary>
        ///  Assembly has no location.
        /// </summary> 
        None = 0,

        /// <summary>
        /// Assembly runs on server location.
        /// </summary> 
        Server = 1 << 2,

        /// <summary>
        /// Assembly runs on client location.
        /// </summary> 
        Client = 1 << 3,

        /// <summary>
        /// Assembly runs on client and server location.
        /// </summary> 
        Shared = Server | Client
    } 
} 
