using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security;
namespace Daltetec.Framework.Shared.Core.SharedFunctions.Xml
{ 
    /// <remarks/> 
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")] 
    [SerializableAttribute()] 
    /// <summary>
    /// Enum constants for Assembly LookupKind
    /// </summary>
    /// <seealso cref="System.Enum" />
    public enum AssemblyLookupKind 
    { 
        /// <summary>
        /// Assembly is of None
        /// </summary>
        None,
        /// <summary>
        /// Assembly is of Load
        /// </summary>
        Load,
        /// <summary>
        /// Assembly is of LoadFrom
        /// </summary>
        LoadFrom,
    } 
} 
