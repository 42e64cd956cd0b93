/*
 * Runs a delegate while holding a ReaderWriterLockSlim in read, write or upgradeable-read mode,
 * and releases the same mode afterwards even if the delegate throws. The Action overload wraps its
 * delegate in a Func that returns null, so both overloads share one enter and exit path.
 */
namespace System.Threading
{
    public static class DaltetecFrameworkSharedCoreSharedFunctionsExtensionMethods
    {
        public static void Execute(this ReaderWriterLockSlim readerWriterLockSlim, ReaderWriterLockSlimMode mode, Action action)
        {
            readerWriterLockSlim.Execute(mode, () => { action(); return (object)null; });
        }
        public static T Execute<T>(this ReaderWriterLockSlim readerWriterLockSlim, ReaderWriterLockSlimMode mode, Func<T> action)
        {
            // see http://stackoverflow.com/questions/1132843/c-sharp-idispose-as-lock-helper

            if (readerWriterLockSlim == null)
            {
                throw new ArgumentNullException("readerWriterLockSlim");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // An unknown mode throws here before any lock is taken, so there is nothing to
            // release.
            switch (mode)
            {
                case ReaderWriterLockSlimMode.Read:
                    readerWriterLockSlim.EnterReadLock();
                    break;
                case ReaderWriterLockSlimMode.Write:
                    readerWriterLockSlim.EnterWriteLock();
                    break;
                case ReaderWriterLockSlimMode.UpgradeableRead:
                    readerWriterLockSlim.EnterUpgradeableReadLock();
                    break;
                default:
                    throw new ArgumentException("Ungültiger mode: {0}.".FormatWith(System.Threading.Thread.CurrentThread.CurrentUICulture, mode), "mode");
            }

            // The finally block exits the mode entered above, so the lock is freed whether the
            // action returns or throws. The action's result is handed back only after the release.
            try
            {
                // The action runs on the calling thread while the lock is held. Unless the lock
                // was created with recursion support, entering the lock again inside the action
                // throws LockRecursionException.
                return action();
            }
            finally
            {
                switch (mode)
                {
                    case ReaderWriterLockSlimMode.Read:
                        readerWriterLockSlim.ExitReadLock();
                        break;
                    case ReaderWriterLockSlimMode.Write:
                        readerWriterLockSlim.ExitWriteLock();
                        break;
                    case ReaderWriterLockSlimMode.UpgradeableRead:
                        readerWriterLockSlim.ExitUpgradeableReadLock();
                        break;
                    default:
                        throw new ArgumentException("Ungültiger mode: {0}.".FormatWith(System.Threading.Thread.CurrentThread.CurrentUICulture, mode), "mode");
                }
            }
        }
    }
}
