/*
 * Wraps another XmlObjectSerializer and sends each overridden read and write call to it unchanged.
 * It can stand wherever an XmlObjectSerializer is expected, while the wrapped serializer does all
 * the work.
 */
using System.Xml;
using System.Runtime.Serialization;


namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class ProgressDataContractSerializer : XmlObjectSerializer
    {
        /// <summary>
        /// This is set only in the constructor and is not checked there. A null argument only fails
        /// on the first call, with a NullReferenceException.
        /// </summary>
        XmlObjectSerializer _XmlObjectSerializer;

        public ProgressDataContractSerializer(XmlObjectSerializer xmlObjectSerializer)
        {
            _XmlObjectSerializer = xmlObjectSerializer;
        }

        public override bool IsStartObject(XmlDictionaryReader reader)
        {

            return _XmlObjectSerializer.IsStartObject(reader);

        }
        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {

            return _XmlObjectSerializer.ReadObject(reader, verifyObjectName);

        }
        public override void WriteEndObject(XmlDictionaryWriter writer)
        {

            _XmlObjectSerializer.WriteEndObject(writer);

        }
        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {

            _XmlObjectSerializer.WriteObjectContent(writer, graph);

        }
        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {

            _XmlObjectSerializer.WriteStartObject(writer, graph);

        }
    }
}
