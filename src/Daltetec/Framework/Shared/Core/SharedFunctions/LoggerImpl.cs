/*
 * Log entries that the logging block accepts are queued and written by a background task instead
 * of the calling thread. Write enqueues an entry and signals _EnqueuedEvent. DeQueue, started in
 * the constructor, drains the queue each time it is signalled and exits once only _StopEvent is
 * set. Dispose sets the stop event and waits for that task before releasing the events.
 */
using System.Collections.Concurrent;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    internal class LoggerImpl : ILogger, IDisposable
    {
        ConcurrentQueue<LogEntry> _LogEntryQueue = new ConcurrentQueue<LogEntry>();
        ManualResetEventSlim _EnqueuedEvent;
        ManualResetEventSlim _StopEvent;
        Task _DeQueueTask;

        public LoggerImpl()
        {
            _EnqueuedEvent = new ManualResetEventSlim(false);
            _StopEvent = new ManualResetEventSlim(false);
            _DeQueueTask = Task.Run(() => DeQueue());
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
            if (_DeQueueTask != null && _StopEvent != null)
            {
                _StopEvent.Set();
                _DeQueueTask.Wait();
            }
            if (_EnqueuedEvent != null)
            {
                _EnqueuedEvent.Dispose();
                _EnqueuedEvent = null;
            }
            if (_StopEvent != null)
            {
                _StopEvent.Dispose();
                _StopEvent = null;
            }
            if (_DeQueueTask != null)
            {
                _DeQueueTask.Dispose();
                _DeQueueTask = null;
            }
        }

        #endregion

        void DeQueue()
        {
            var handles = new WaitHandle[] { _EnqueuedEvent.WaitHandle, _StopEvent.WaitHandle };
            // WaitAny reports the lowest signalled index, so when both events are set the queue is
            // drained once more before the stop signal ends the loop.
            while(WaitHandle.WaitAny(handles)==0)
            {

                // Resetting before draining means an entry enqueued mid-drain sets the event again
                // and is picked up on the next pass.
                _EnqueuedEvent.Reset();
                LogEntry logEntry = null;
                while (_LogEntryQueue.TryDequeue(out logEntry))
                {
                    Logger.Write(logEntry);
                }
            }
        }

        public void Write(TraceEventType severity, string msg, params object[] parameters)
        {
            // Only calls with parameters are formatted: ("{0} of {1}", 3, 5) gives "3 of 5", while
            // with none msg is used as is, braces included.
            string message = parameters == null || parameters.Length == 0 ? msg : String.Format(msg, parameters);

            var logEntry = new LogEntry
            {
                TimeStamp = DateTime.Now,
                Message = message,
                Severity = severity
            };
            logEntry.Categories.Add(@"General Policy");
            logEntry.Categories.Add(@"General");

            // The field is read once here. After Dispose it is null, and entries go straight to
            // Logger.Write on the calling thread.
            var enqueuedEvent = _EnqueuedEvent;
            if (enqueuedEvent != null && Logger.ShouldLog(logEntry))
            {
                _LogEntryQueue.Enqueue(logEntry);
                enqueuedEvent.Set();
            }
            else
            {
                Logger.Write(logEntry);
            }          
        }

    }
    
}
