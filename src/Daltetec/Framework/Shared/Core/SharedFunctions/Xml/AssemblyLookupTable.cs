using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.Xml
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public partial class AssemblyLookupTable
    {
        /// <remarks/>
        [XmlElementAttribute("Entry")]
        public AssemblyLookupTableEntry[] Items { get; set; }
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true)]
    public partial class AssemblyLookupTableEntry
    {
        /// <remarks/>
        [XmlAttributeAttribute()]
        public string PartialName { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public string FullName { get; set; }

        /// <remarks/>
        [XmlAttributeAttribute()]
        public AssemblyLookupKind Kind { get; set; }
    }
}
