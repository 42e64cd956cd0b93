using System;
using System.Threading;
using Microsoft.Practices.Unity;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.ContainerExtensions
{
    /// <summary>
    /// Guards a container: registrations take the write lock, resolves run under the read lock, so
    /// a registration made while the same thread resolves fails instead of waiting.
    /// </summary>
    public class ReaderWriterLockExtension : UnityContainerExtension
    {
        private ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        protected override void Initialize()
        {
        }

        public void ExitWriteLock()
        {
            readerWriterLock.ExitWriteLock();
        }

        internal T Read<T>(Func<T> read)
        {
            return readerWriterLock.Execute(ReaderWriterLockSlimMode.Read, read);
        }
    }
}
