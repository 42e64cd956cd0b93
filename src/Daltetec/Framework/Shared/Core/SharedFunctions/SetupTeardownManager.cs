/*
 * Coordinates teardown of a service-locator scope and its child scopes. Each manager registers
 * with the manager of its parent locator, so ShutdownAsync on a parent blocks until every child
 * has finished disposing and unregistered. Tasks passed to WaitFor are tracked until they end, and
 * disposal is deferred until the tracked tasks complete. The order is PreviewDisposing and
 * Disposing, then CmcCachesDisabling, the supplied dispose action, unregistering from the parent,
 * and finally Disposed.
 */
using Microsoft.Practices.ServiceLocation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public sealed class SetupTeardownManager
    {
        private bool _IsDisposed;
        /// <summary>
        /// Guards _Children, _Tasks and _IsDisposed; children take their parent's lock object to
        /// add or remove themselves.
        /// </summary>
        private object _LockObject;
        private SetupTeardownManager _Parent;
        private List<SetupTeardownManager> _Children = new List<SetupTeardownManager>();
        public event EventHandler PreviewDisposing;
        private IServiceLocator ServiceLocator { get; set; }

        public event EventHandler Disposing;
        private List<Task> _Tasks = new List<Task>();
        public event EventHandler CmcCachesDisabling;
        public event EventHandler Disposed;

        public SetupTeardownManager(IServiceLocator serviceLocator)
        {
            _LockObject = new object();
            ServiceLocator = serviceLocator;
            // A root locator registers nowhere; a child resolves its parent's manager from the
            // parent locator, which therefore needs one registered.
            if (ServiceLocator.GetParent() != null)
            {
                _Parent = ServiceLocator.GetParent().GetInstance<SetupTeardownManager>();

                lock (_Parent._LockObject)
                {
                    _Parent._Children.Add(this);
                    var parentName = _Parent != null ? "Parent = " + _Parent.GetHashCode() : "Ambient";
                    LoggingHelper.Write(TraceEventType.Verbose, "Der ServiceLocator {0} wurde erstellt. ({1})", ServiceLocator.GetHashCode(), parentName);
                }
            }
        }

        public void WaitFor(Task task)
        {
            Task autoRemove;
            lock (_LockObject)
            {
                if (_IsDisposed)
                    throw new InvalidOperationException("SetupTeardownManager already disposed");
                // autoRemove is declared before the continuation is created so the lambda can
                // capture it and remove the continuation itself from _Tasks once the task ends; it
                // is the continuation that is tracked, not the task.
                autoRemove = null;
                autoRemove = task.ContinueWith((t) => { lock (_LockObject) { _Tasks.Remove(autoRemove); } }, TaskScheduler.Default);
                _Tasks.Add(autoRemove);
            }
        }

        public void ShutdownAsync(Action disposeAction)
        {
            // Shutting down once the parent has been disposed is rejected.
            if (_Parent != null && _Parent._IsDisposed)
                throw new InvalidOperationException();
            var dispatcher = ServiceLocator.GetDispatcher();
            var parent = ServiceLocator.GetParent();
            var parentName = parent != null ? "Parent = " + parent.GetHashCode() : "Ambient";
            LoggingHelper.Write(TraceEventType.Verbose, "Der ServiceLocator {0} wird aufgeräumt. ({1})", ServiceLocator.GetHashCode(), parentName);
            // These events fire before waiting for children or tasks.
            PreviewDisposing.SafeInvoke(this, EventArgs.Empty);
            Disposing.SafeInvoke(this, EventArgs.Empty);
            Task[] tasks = null;
            lock (_LockObject)
            {
                while (_Children.Count > 0)
                {
                    LoggingHelper.Write(TraceEventType.Verbose, "Der ServiceLocator {0} wartet auf ChildScopes... ({1})", ServiceLocator.GetHashCode(), parentName);
                    // Monitor.Wait releases the lock so children can take it to unregister, and
                    // the count is rechecked at least every 333 ms.
                    Monitor.Wait(_LockObject, 333);
                }
                if (_IsDisposed)
                    throw new InvalidOperationException("Es wurde versucht mehrfach Dispose für SetupTeardownManager aufzurufen.");
                // Marked disposed under the lock, so WaitFor throws from here on; the task
                // snapshot is taken in the same step.
                _IsDisposed = true;
                tasks = _Tasks.ToArray();
            }
            Action removeFromParent = () =>
                {
                    if (_Parent != null)
                    {
                        LoggingHelper.Write(TraceEventType.Verbose, "Der ServiceLocator {0} versucht sich beim Parent abzumelden. ({1})", ServiceLocator.GetHashCode(), parentName);
                        lock (_Parent._LockObject)
                        {
                            _Parent._Children.Remove(this);
                            LoggingHelper.Write(TraceEventType.Verbose, "Der ServiceLocator {0} hat sich beim Parent abgemeldet. ({1})", ServiceLocator.GetHashCode(), parentName);
                        }
                    }
                };
            // With pending tasks, disposal is scheduled as a continuation of all of them and
            // ShutdownAsync returns at once; otherwise disposal runs synchronously.
            if (tasks.Length > 0)
            {
                // http://blogs.msdn.com/b/pfxteam/archive/2011/09/27/10218816.aspx warten kann je nach Situation zum Deadlock führen
                Task.Factory.ContinueWhenAll(tasks, (t) => InvokeDisposeAction(dispatcher, parentName, disposeAction, removeFromParent));
            }
            else
            {
                InvokeDisposeAction(dispatcher, parentName, disposeAction, removeFromParent);
            }
        }

        private void InvokeDisposeAction(Dispatcher dispatcher, string parentName, Action disposeAction, Action removeFromParent)
        {
            LoggingHelper.Write(TraceEventType.Verbose, "Deaktiviere CMCs an ServiceLocator {0}. ({1})", ServiceLocator.GetHashCode(), parentName);
            CmcCachesDisabling.SafeInvoke(this, EventArgs.Empty);
            LoggingHelper.Write(TraceEventType.Verbose, "Rufe Dispose an ServiceLocator {0} auf. ({1})", ServiceLocator.GetHashCode(), parentName);
            // With a dispatcher whose shutdown has not begun, the action is invoked on it and the
            // caller must be on another thread, or an exception is thrown; otherwise the action
            // runs on the current thread.
            if (dispatcher != null && !dispatcher.HasShutdownStarted)
            {
                if(dispatcher.CheckAccess())
                {
                    throw new InvalidOperationException("Falscher Thread.");
                }
                dispatcher.Invoke(disposeAction);
            }
            else
            {
                disposeAction();
            }
            // The parent is notified only after the dispose action finishes, which lets a parent
            // waiting in its child loop proceed.
            removeFromParent();
            Disposed.SafeInvoke(this, EventArgs.Empty);
            LoggingHelper.Write(TraceEventType.Verbose, "Der ServiceLocator {0} wurde fertig aufgeräumt. ({1})", ServiceLocator.GetHashCode(), parentName);
            _Tasks = null;
        }
    }
}
