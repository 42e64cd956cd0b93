/*
 * Carries a target object and caller state alongside an IAsyncResult, forwarding wait handle and
 * completion queries to the wrapped result.
 */
using System;
using System.Threading;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class AsyncResultWrapper<T> : IAsyncResult
    {
        public T Target { get; private set; }
        public IAsyncResult WrappedResult { get; set; }

        public AsyncResultWrapper(T target, object asyncState)
        {
            Target = target;
            AsyncState = asyncState;
        }

        public object AsyncState { get; private set; }
        /// <summary>
        /// These three members read WrappedResult, so it must be assigned before any of them is
        /// queried.
        /// </summary>
        public WaitHandle AsyncWaitHandle { get { return WrappedResult.AsyncWaitHandle; } }
        public bool CompletedSynchronously { get { return WrappedResult.CompletedSynchronously; } }
        public bool IsCompleted { get { return WrappedResult.IsCompleted; } }
    }
}
