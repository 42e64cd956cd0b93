using System;
using Microsoft.Practices.ServiceLocation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// Runs work under the lock and passes its result to an optional follow-up action.
    /// </summary>
    public class LockManager : IDisposable
    {
        protected ReaderWriterLockSlim ReaderWriterLock;
        protected IServiceLocator ServiceLocator { get; private set; }

        public LockManager(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
            ReaderWriterLock = new ReaderWriterLockSlim();
        }

        public void Read<T>(Func<T> readFunc, Action<T> postReadAction = null)
        {
            Modify(ReaderWriterLockSlimMode.Read, readFunc, postReadAction);
        }

        public void Write<T>(Func<T> writeFunc, Action<T> postWriteAction = null)
        {
            Modify(ReaderWriterLockSlimMode.Write, writeFunc, postWriteAction);
        }

        public void Read(Action readAction)
        {
            Modify(ReaderWriterLockSlimMode.Read, () =>
            {
                readAction();
                return true;
            }, null);
        }

        public void Write(Action writeAction)
        {
            Modify(ReaderWriterLockSlimMode.Write, () =>
            {
                writeAction();
                return true;
            }, null);
        }

        /// <summary>
        /// On the UI thread this returns before the work finishes, so callers get the result only
        /// through the follow-up.
        /// </summary>
        private async void Modify<T>(ReaderWriterLockSlimMode mode, Func<T> writeFunc, Action<T> postWriteAction = null)
        {
            var dispatcher = ServiceLocator.GetDispatcher();

            T ret = default(T);

            // Locked work moves to the thread pool to keep the UI responsive; the await resumes on
            // the captured context, so the follow-up runs on the UI thread.
            if (dispatcher != null && dispatcher.CheckAccess())
            {
                ret = await Task.Run(() => ModifyInternal(mode, writeFunc));
            }
            else
            {
                // Other threads run both the work and the follow-up synchronously.
                ret = ModifyInternal(mode, writeFunc);
            }

            if (postWriteAction != null)
            {
                postWriteAction(ret);
            }
        }

        private T ModifyInternal<T>(ReaderWriterLockSlimMode mode, Func<T> writeFunc)
        {
            return ReaderWriterLock.Execute(mode, writeFunc);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nulling the lock makes a second Dispose a no-op.
            if (!disposing) return;
            if (ReaderWriterLock == null) return;
            ReaderWriterLock.Dispose();
            ReaderWriterLock = null;
        }

        #endregion
    }
}
