using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public static class CoreHelper
    {
        /// <summary>
        /// Reads an object of type T from its XML text with the XmlSerializer.
        /// </summary>
        public static T DeserializeXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        /// <summary>
        /// The serializer for DataContract classes of the given type.
        /// </summary>
        public static XmlObjectSerializer CreateXmlObjectSerializer(Type type)
        {
            return new DataContractSerializer(type);
        }
    }
}
