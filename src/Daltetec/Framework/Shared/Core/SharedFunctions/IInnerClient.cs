using System; 
using System.ServiceModel; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{ 
    /// <summary>
    /// Interface IInnerClient
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IInnerClient<T> : ICommunicationObject, IDisposable 
    { 
        /// <summary>
        /// Gets the exposed channel.
        /// </summary>
        T ExposedChannel { get; } 
    } 
} 
