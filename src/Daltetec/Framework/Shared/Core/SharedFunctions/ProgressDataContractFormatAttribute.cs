/*
 * Operation behavior attribute. When WCF applies it on the client or the dispatch side, it swaps
 * the operation's DataContractSerializerOperationBehavior for a
 * ProgressDataContractSerializerOperationBehavior built from the same description. Validate and
 * AddBindingParameters do nothing.
 */
using System;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// The format attribute for computed message.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ProgressDataContractFormatAttribute : Attribute,
        IOperationBehavior
    {
        public void ApplyClientBehavior(OperationDescription description, ClientOperation proxy)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void ApplyDispatchBehavior(OperationDescription description, DispatchOperation dispatch)
        {
            ReplaceDataContractSerializerOperationBehavior(description);
        }

        public void Validate(OperationDescription description)
        {
        }

        private static void ReplaceDataContractSerializerOperationBehavior(OperationDescription description)
        {
            // Only the first behavior of that type is removed. The replacement is added even when
            // none was found, so the operation always ends up with the progress behavior.
            var defaultBehavior = description.Behaviors.Find<DataContractSerializerOperationBehavior>();
            if (defaultBehavior != null)
            {
                description.Behaviors.Remove(defaultBehavior);
            }

            description.Behaviors.Add(new ProgressDataContractSerializerOperationBehavior(description));
        }

        public void AddBindingParameters(OperationDescription description, BindingParameterCollection parameters)
        {
        }
    }
}
