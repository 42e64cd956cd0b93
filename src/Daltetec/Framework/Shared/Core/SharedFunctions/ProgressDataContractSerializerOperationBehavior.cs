/*
 * A WCF operation behavior that lets the base DataContractSerializerOperationBehavior build each
 * serializer from the same type, name, namespace and known types, then wraps it before the runtime
 * uses it. Both overloads, the one with string names and the one with XmlDictionaryString names,
 * wrap in the same way.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel.Description;
using System.Xml;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// Hands out the serializers of the DataContractSerializerOperationBehavior wrapped in a
    /// <see cref="ProgressDataContractSerializer"/>.
    /// </summary>
    public class ProgressDataContractSerializerOperationBehavior : DataContractSerializerOperationBehavior
    {
        public ProgressDataContractSerializerOperationBehavior(OperationDescription operation)
            : base(operation)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new ProgressDataContractSerializer(base.CreateSerializer(type, name, ns, knownTypes));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new ProgressDataContractSerializer(base.CreateSerializer(type, name, ns, knownTypes));
        }
    }
}
