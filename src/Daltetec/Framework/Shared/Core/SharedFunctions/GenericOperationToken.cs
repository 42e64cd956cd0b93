/*
 * Runs a caller-supplied action when a token is constructed and another when it is disposed, so a
 * using block can bracket an operation.
 */
using System;
namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
public class GenericOperationToken<T> : IDisposable where T : GenericOperationToken<T>
    {
        private Action<T> _DisposeAction;

        public GenericOperationToken(Action<T> create, Action<T> dispose)
        {
            _DisposeAction = dispose;
            create.SafeInvoke(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Clearing the action after it runs makes any later Dispose call do nothing.
            if (disposing && _DisposeAction != null)
            {
                _DisposeAction.SafeInvoke(this);
                _DisposeAction = null;
            }
        }
    }
}
