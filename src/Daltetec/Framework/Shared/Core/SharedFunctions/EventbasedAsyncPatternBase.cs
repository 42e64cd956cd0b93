/*
 * Base for services that offer each operation either as a blocking call (Execute) or as an
 * event-based asynchronous call (ExecuteAsync), with one callback that takes a userState and the
 * arguments. Three dictionaries share one lock, the SyncRoot of _UserStateToAsyncOperation. They
 * map userState to its AsyncOperation or to the blocking sentinel, userState to the running
 * callback's event container, and callback to the container holding its Completed and progress
 * subscribers. The callback uses Post, PostProgress and TaskCanceled with its userState.
 * CancelAsync removes the live entry, and that missing entry is how cancellation is seen.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public abstract class EventbasedAsyncPatternBase
    {
        /// <summary>
        /// Sentinel stored instead of an AsyncOperation for blocking runs; Post compares against it
        /// by reference so it can run actions inline.
        /// </summary>
        private readonly object _Synchronous = new object();
        /// <summary>
        /// A present entry means the operation is live; TaskCanceled reports a missing entry as
        /// canceled.
        /// </summary>
        private HybridDictionary _UserStateToAsyncOperation = new HybridDictionary();
        private HybridDictionary _CallbackToEventContainer = new HybridDictionary();
        /// <summary>
        /// Lets PostProgress find the subscribers for a running userState without knowing its
        /// callback; a null value means none were registered.
        /// </summary>
        private HybridDictionary _UserStateToEventContainer = new HybridDictionary();

        protected T Execute<T>(DoWorkCallback<T> doWorkCallback, params object[] args)
        {
            object userState = Guid.NewGuid();
            T result = default(T);
            Exception exception = null;
            EventContainer<T> eventContainer = null;

            // Containers are keyed by delegate, and equal delegates (same method and target) find
            // the same container.
            lock (_UserStateToAsyncOperation.SyncRoot)
                if (_CallbackToEventContainer.Contains(doWorkCallback)) eventContainer = (EventContainer<T>)_CallbackToEventContainer[doWorkCallback];
            try
            {
                lock (_UserStateToAsyncOperation.SyncRoot)
                {
                    _UserStateToAsyncOperation.Add(userState, _Synchronous);
                    _UserStateToEventContainer.Add(userState, eventContainer);
                }
                // Runs on the caller's thread; Post calls made from it execute inline because the
                // entry maps to _Synchronous.
                result = doWorkCallback(userState, args);
            }
            catch (Exception ex)
            {
                // Not rethrown: the caller gets default(T), and only Completed subscribers see the
                // exception.
                exception = ex;
                result = default(T);
            }
            finally
            {
                // Entries are removed after the run, whether it succeeded or failed.
                lock (_UserStateToAsyncOperation.SyncRoot)
                {
                    _UserStateToAsyncOperation.Remove(userState);
                    _UserStateToEventContainer.Remove(userState);
                }
            }
            // Raised inline with canceled always false, because CancelAsync never removes
            // synchronous entries.
            if (eventContainer != null)
                eventContainer.OnCompleted(new AsyncCompletedEventArgs<T>(result, exception, false, userState));
            return result;
        }

        private delegate void ExecuteIfNotCanceledCallback<T>(AsyncOperation asyncOp, DoWorkCallback<T> doWorkCallback, params object[] args);
        /// <summary>
        /// Returns at once: delegate BeginInvoke runs the work on another thread, and results
        /// arrive only through Completed subscribers registered for doWorkCallback.
        /// </summary>
        protected void ExecuteAsync<T>(object userState, DoWorkCallback<T> doWorkCallback, params object[] args)
        {
            //Creates an AsyncOperation for tracking the duration of a particular asynchronous operation.
            AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(userState);
            //Adds the task corresponding to the userState to the dictionary of userStatesToX
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                if (_UserStateToAsyncOperation.Contains(userState))
                {
                    throw new ArgumentException(@"userState parameter must be unique", "userState");
                }
                // The AsyncOperation captures the caller's synchronization context, so later posts
                // and the completion are marshaled back to it.
                _UserStateToAsyncOperation[userState] = asyncOp;
            }
            //Starts the asynchronous task.
            var doWorker = new ExecuteIfNotCanceledCallback<T>(ExecuteIfNotCanceled);
            doWorker.BeginInvoke(asyncOp, doWorkCallback, args, null, null);
        }

        /// <summary>
        /// True whenever the userState has no live entry (canceled, finished or unknown), because
        /// the HybridDictionary indexer yields null for a missing key.
        /// </summary>
        protected bool TaskCanceled(object userState)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
                return _UserStateToAsyncOperation[userState] == null;
        }

        /// <summary>
        /// A false result means the operation is live and the action ran or was queued. True means
        /// the operation is no longer tracked, so the callback can stop. Example: after
        /// CancelAsync(state), Post(state, ...) drops the action and returns true.
        /// </summary>
        protected bool Post<T>(object userState, Action<T> action, T arg)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
                if (_UserStateToAsyncOperation.Contains(userState))
                {
                    // Blocking runs call the action directly. Async runs queue it to the captured
                    // context, where it runs later and the boxed arg is cast back to T.
                    if (_UserStateToAsyncOperation[userState] == _Synchronous)
                        action(arg);
                    else
                        ((AsyncOperation)_UserStateToAsyncOperation[userState]).Post((x) => action((T)x), arg);
                    return false;
                }
            return true;
        }
        protected bool Post(object userState, Action action)
        {
            return Post<object>(userState, _ => action(), null);
        }

        /// <summary>
        /// Uses the same return rule as Post. With no progress subscribers nothing is posted, and
        /// the result still reports whether the operation was canceled.
        /// </summary>
        protected bool PostProgress(object userState, int progressPercentage, string message)
        {
            EventContainerBase eventContainer;
            lock (_UserStateToAsyncOperation.SyncRoot)
                eventContainer = (EventContainerBase)_UserStateToEventContainer[userState];
            return (eventContainer != null) ? Post<ProgressChangedWithMessageEventArgs>(userState, eventContainer.OnProgressChanged, new ProgressChangedWithMessageEventArgs(message, progressPercentage, userState)) : TaskCanceled(userState);
        }

        /// <summary>
        /// Only AsyncOperation entries are removed, so a blocking Execute cannot be canceled. The
        /// callback notices only at its next Post, PostProgress or TaskCanceled call, and the
        /// completion then reports canceled.
        /// </summary>
        public virtual void CancelAsync(object userState)
        {
            //Get the task corresponding to the userState from the dictionary of userStates and remove it iff exists
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                var asyncOp = _UserStateToAsyncOperation[userState] as AsyncOperation;
                //If the task exists, mark it as cancelled.            
                if (asyncOp != null)
                {
                    _UserStateToAsyncOperation.Remove(userState);
                }
            }
        }

        //Executes the long running task.
        //If the task has not been cancelled starts the task and raises the events based on whether the long running task resulted in some exception or completed succesfully.
        private void ExecuteIfNotCanceled<T>(AsyncOperation asyncOperation, DoWorkCallback<T> doWorkCallback, params object[] args)
        {
            T result = default(T);
            Exception exception = null;
            // If the operation was canceled before the worker started, the callback never runs and
            // completion carries default(T).
            if (!TaskCanceled(asyncOperation.UserSuppliedState))
            {
                try
                {
                    lock (_UserStateToAsyncOperation.SyncRoot)
                        _UserStateToEventContainer.Add(asyncOperation.UserSuppliedState, _CallbackToEventContainer[doWorkCallback]);
                    result = doWorkCallback(asyncOperation.UserSuppliedState, args);
                    lock (_UserStateToAsyncOperation.SyncRoot)
                        _UserStateToEventContainer.Remove(asyncOperation.UserSuppliedState);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    lock (_UserStateToAsyncOperation.SyncRoot)
                        _UserStateToEventContainer.Remove(asyncOperation.UserSuppliedState);
                }
            }
            // Canceled is read again after the run, so a CancelAsync during the work marks the
            // result canceled even if the callback finished normally.
            CompletionMethod(result, exception, TaskCanceled(asyncOperation.UserSuppliedState), asyncOperation, doWorkCallback);
        }
        //Completion method which raises the completed event.
        private void CompletionMethod<T>(T result, Exception exception, bool canceled, AsyncOperation asyncOperation, DoWorkCallback<T> doWorkCallback)
        {
            // If the task was not previously canceled,
            // remove the task from the list of tasks.
            if (!canceled)
            {
                // A canceled entry is already gone. Removing a finished one here makes later Post
                // and TaskCanceled calls for this userState return true.
                lock (_UserStateToAsyncOperation.SyncRoot)
                    _UserStateToAsyncOperation.Remove(asyncOperation.UserSuppliedState);
            }

            // Package the results of the operation in an
            // AsyncCompletedEventArgs<T>.
            var eventArgs = new AsyncCompletedEventArgs<T>(result, exception, canceled, asyncOperation.UserSuppliedState);

            // End the task. The asyncOperation object is responsible 
            // for marshaling the call.
            lock (_UserStateToAsyncOperation.SyncRoot)
                if (_CallbackToEventContainer != null && _CallbackToEventContainer.Contains(doWorkCallback))
                    asyncOperation.PostOperationCompleted(((EventContainer<T>)_CallbackToEventContainer[doWorkCallback]).OnCompleted, eventArgs);
                else
                    asyncOperation.OperationCompleted();

            // Note that after the call to OperationCompleted, 
            // asyncOp is no longer usable, and any attempt to use it
            // will cause an exception to be thrown.
        }

        /// <summary>
        /// OnProgressChanged takes object so it can be passed where a state-taking delegate is
        /// expected, and it raises both progress events with the same args.
        /// </summary>
        private class EventContainerBase
        {
            public event ProgressChangedEventHandler ProgressChanged;
            public event ProgressChangedWithMessageEventHandler ProgressChangedWithMessage;
            public void OnProgressChanged(object state)
            {
                var arg = (ProgressChangedWithMessageEventArgs)state;
                this.ProgressChanged.SafeInvoke(this, arg);
                this.ProgressChangedWithMessage.SafeInvoke(this, arg);
            }
        }

        /// <summary>
        /// T must match the callback's result type, because every lookup casts the stored container
        /// to EventContainer&lt;T&gt;.
        /// </summary>
        private class EventContainer<T> : EventContainerBase
        {
            public event AsyncCompletedEventHandler<T> Completed;
            public void OnCompleted(object state)
            {
                if (Completed != null) Completed(this, (AsyncCompletedEventArgs<T>)state);
            }
        }

        /// <summary>
        /// Creates the container on first registration; the progress registrations use the same key
        /// and type, so they may come first.
        /// </summary>
        protected void RegisterCompleted<T>(DoWorkCallback<T> doWorkCallback, AsyncCompletedEventHandler<T> value)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                if (!_CallbackToEventContainer.Contains(doWorkCallback)) _CallbackToEventContainer.Add(doWorkCallback, new EventContainer<T>());
                ((EventContainer<T>)_CallbackToEventContainer[doWorkCallback]).Completed += value;
            }
        }
        protected void UnregisterCompleted<T>(DoWorkCallback<T> doWorkCallback, AsyncCompletedEventHandler<T> value)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                ((EventContainer<T>)_CallbackToEventContainer[doWorkCallback]).Completed -= value;
            }
        }

        protected void RegisterProgressChanged<T>(DoWorkCallback<T> doWorkCallback, ProgressChangedWithMessageEventHandler value)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                if (!_CallbackToEventContainer.Contains(doWorkCallback)) _CallbackToEventContainer.Add(doWorkCallback, new EventContainer<T>());
                ((EventContainerBase)_CallbackToEventContainer[doWorkCallback]).ProgressChangedWithMessage += value;
            }
        }
        protected void UnregisterProgressChanged<T>(DoWorkCallback<T> doWorkCallback, ProgressChangedWithMessageEventHandler value)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                ((EventContainerBase)_CallbackToEventContainer[doWorkCallback]).ProgressChangedWithMessage -= value;
            }
        }

        protected void RegisterProgressChanged<T>(DoWorkCallback<T> doWorkCallback, ProgressChangedEventHandler value)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                if (!_CallbackToEventContainer.Contains(doWorkCallback)) _CallbackToEventContainer.Add(doWorkCallback, new EventContainer<T>());
                ((EventContainerBase)_CallbackToEventContainer[doWorkCallback]).ProgressChanged += value;
            }
        }
        protected void UnregisterProgressChanged<T>(DoWorkCallback<T> doWorkCallback, ProgressChangedEventHandler value)
        {
            lock (_UserStateToAsyncOperation.SyncRoot)
            {
                ((EventContainerBase)_CallbackToEventContainer[doWorkCallback]).ProgressChanged -= value;
            }
        }
    }
}
