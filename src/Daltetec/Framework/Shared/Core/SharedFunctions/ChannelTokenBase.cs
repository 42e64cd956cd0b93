/*
 * Abstract disposable token that runs caller delegates against a TService; subclasses implement
 * delegate execution, transactions and cleanup.
 */
using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public abstract class ChannelTokenBase<TService> : IDisposable
    {
        public abstract IChannelTransaction BeginTransaction();

        public void ProcessServiceAction(Action<TService> action)
        {
            // Wraps the action in a func that returns null, so both overloads share the one
            // abstract execution path.
            ProcessServiceFunc<object>(
                service =>
                {
                    action(service);
                    return null;
                });
        }

        public abstract TResult ProcessServiceFunc<TResult>(Func<TService, TResult> func);


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
