/*
 * Runs caller-supplied delegates under a shared ReaderWriterLockSlim through its Execute extension
 * and can pass each result to a follow-up action. Every public entry point goes through Modify,
 * which asks the service locator for a dispatcher. On the dispatcher's own thread Modify runs the
 * delegate on the thread pool; on any other thread it runs inline. Observe then either rethrows a
 * failure at once or leaves it to surface when the pending work ends.
 */
using System;
using Microsoft.Practices.ServiceLocation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class LockManager : IDisposable
    {
        /// <summary>
        /// Every call on this instance shares this lock; Dispose sets it to null, which makes a
        /// second Dispose return early.
        /// </summary>
        protected ReaderWriterLockSlim ReaderWriterLock;
        protected IServiceLocator ServiceLocator { get; private set; }

        public LockManager(IServiceLocator serviceLocator)
        {
            ServiceLocator = serviceLocator;
            ReaderWriterLock = new ReaderWriterLockSlim();
        }

        public void Read<T>(Func<T> readFunc, Action<T> postReadAction = null)
        {
            Observe(Modify(ReaderWriterLockSlimMode.Read, readFunc, postReadAction));
        }

        public void Write<T>(Func<T> writeFunc, Action<T> postWriteAction = null)
        {
            Observe(Modify(ReaderWriterLockSlimMode.Write, writeFunc, postWriteAction));
        }

        public void Read(Action readAction)
        {
            // Wrapping the action in a function that returns true lets it use the generic path;
            // the value is discarded because no post action is given.
            Observe(Modify(ReaderWriterLockSlimMode.Read, () =>
            {
                readAction();
                return true;
            }, null));
        }

        public void Write(Action writeAction)
        {
            Observe(Modify(ReaderWriterLockSlimMode.Write, () =>
            {
                writeAction();
                return true;
            }, null));
        }

        private async Task Modify<T>(ReaderWriterLockSlimMode mode, Func<T> func, Action<T> postAction = null)
        {
            var dispatcher = ServiceLocator.GetDispatcher();

            T result = default(T);

            // Only on the dispatcher's own thread is the work moved to the thread pool; there
            // Modify returns before the delegate has run, so Read or Write return with the work
            // still pending.
            if (dispatcher != null && dispatcher.CheckAccess())
            {
                result = await Task.Run(() => ModifyInternal(mode, func));
            }
            else
            {
                result = ModifyInternal(mode, func);
            }

            // This runs only after func returns. On the inline path it runs before Modify returns,
            // and an exception from func skips it.
            if (postAction != null)
            {
                postAction(result);
            }
        }

        /// <summary>
        /// A run that finished on the calling thread hands its exception to the caller; a run still
        /// awaiting on the UI thread raises it there when it ends.
        /// </summary>
        private static void Observe(Task modification)
        {
            if (modification.IsCompleted)
                modification.GetAwaiter().GetResult();
            else
                RaiseOnCompletion(modification);
        }

        private static async void RaiseOnCompletion(Task modification)
        {
            await modification;
        }

        private T ModifyInternal<T>(ReaderWriterLockSlimMode mode, Func<T> func)
        {
            return ReaderWriterLock.Execute(mode, func);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            if (ReaderWriterLock == null) return;
            ReaderWriterLock.Dispose();
            ReaderWriterLock = null;
        }

        #endregion
    }
}
