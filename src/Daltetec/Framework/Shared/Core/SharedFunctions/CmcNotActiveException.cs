/*
 * Declares a serializable exception with no added members; each of its four constructors passes
 * the message, inner exception or serialized data straight to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    [Serializable()]
    public class CmcNotActiveException : Exception
    {
        public CmcNotActiveException() : base() {}
        public CmcNotActiveException(string message) : base(message) {}
        public CmcNotActiveException(string message, Exception inner) : base(message, inner) {}
        protected CmcNotActiveException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
