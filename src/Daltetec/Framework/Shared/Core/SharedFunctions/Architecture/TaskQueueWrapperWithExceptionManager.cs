/*
 * Wraps an ITaskQueue, forwarding every queue operation unchanged, while errors from the inner
 * queue are filtered through an IExceptionManager under a fixed ExceptionPolicy. The constructor
 * subscribes to the inner queue's Error event. When the manager recommends rethrowing, the wrapper
 * re-raises the error (or the manager's replacement) through its own Error event, or throws it if
 * nobody has subscribed. Disposing unsubscribes and disposes the inner queue, so the wrapper owns
 * it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.Architecture
{
    public sealed class TaskQueueWrapperWithExceptionManager : ITaskQueue, IDisposable
    {
        TaskQueueWrapperWithExceptionManager _Master;
        public TaskQueueWrapperWithExceptionManager(ITaskQueue taskQueue, IExceptionManager exceptionManager, ExceptionPolicy policy)
        {
            _ExceptionManager = exceptionManager;
            _TaskQueue = taskQueue;
            _Policy = policy;
            _TaskQueue.Error += OnTaskQueueError;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(Boolean disposing)
        {
            // The null check makes a second Dispose a no-op. After disposal, the forwarding
            // members dereference a null _TaskQueue.
            if(disposing && _TaskQueue != null)
            {
                _TaskQueue.Error -= OnTaskQueueError;
                _TaskQueue.Dispose();
                _TaskQueue = null;
            }
        }

        private void OnTaskQueueError(object sender, ErrorEventArgs e)
        {
            // Item1 decides whether the error surfaces at all; when it is false, the error is
            // silently dropped. Item2 may supply a replacement exception.
            var recommendation = _ExceptionManager.RethrowRecommended(e.Error, _Policy);
            if (recommendation.Item1)
            {
                var ex = recommendation.Item2 ?? e.Error;
                // Copying to a local keeps a concurrent unsubscribe from nulling the delegate
                // between the check and the call.
                var handler = _Error;
                if (handler != null)
                {
                    handler(this, new ErrorEventArgs(ex));
                    return;
                }
                // This throw happens inside the inner queue's raising of Error, so it propagates
                // into that code rather than to a caller of this wrapper.
                throw ex;
            }
        }

        public Task AppendAsync(Action<CancellationToken> action)
        {
            return _TaskQueue.AppendAsync(action);
        }

        public Task ParallelAppendAsync(params Action<CancellationToken>[] actions)
        {
            return _TaskQueue.ParallelAppendAsync(actions);
        }

        public Task OptionalAppendAsync(Action<CancellationToken> action)
        {
            return _TaskQueue.OptionalAppendAsync(action);
        }

        public Task OptionalParallelAppendAsync(params Action<CancellationToken>[] actions)
        {
            return _TaskQueue.OptionalParallelAppendAsync(actions);
        }

        public Task CancelAppendAsync(Action<CancellationToken> action)
        {
            return _TaskQueue.CancelAppendAsync(action);
        }

        public Task OptionalCancelAppendAsync(Action<CancellationToken> action)
        {
            return _TaskQueue.OptionalCancelAppendAsync(action);
        }

        public Task CancelAsync()
        {
            return _TaskQueue.CancelAsync();
        }

        private EventHandler<ErrorEventArgs> _Error;
        public event EventHandler<ErrorEventArgs> Error
        {
            add
            {
                _Error += value;
            }
            remove
            {
                _Error -= value;
            }
        }
        public ITaskQueue Master
        {
            get
            {
                return _Master;
            }

            set
            {
                // The value must be another TaskQueueWrapperWithExceptionManager, or the cast
                // throws. A null value fails on the next line. The master link is mirrored onto
                // the inner queues.
                _Master = (TaskQueueWrapperWithExceptionManager)value;
                _TaskQueue.Master = _Master._TaskQueue;
            }
        }

        public event EventHandler ReleasedByMaster
        {
            add
            {
                // Unlike Error, these handlers go straight to the inner queue with no exception
                // filtering.
                _TaskQueue.ReleasedByMaster += value;
            }

            remove
            {
                _TaskQueue.ReleasedByMaster -= value;
            }
        }

        public void Complete(bool cancel)
        {
            _TaskQueue.Complete(cancel);
        }

        public Task Completion
        {
            get
            {
                return _TaskQueue.Completion;
            }
        }
        #region Private members
        private ITaskQueue _TaskQueue;
        private IExceptionManager _ExceptionManager;
        private ExceptionPolicy _Policy;
        #endregion Private members
    }
}
