/*
 * Declares the contract of a work queue whose methods each take actions that receive a
 * CancellationToken and answer with a Task, beside an error event, a settable Master queue with
 * its ReleasedByMaster event, and a completion call and task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.Architecture
{
    /// <summary>
    /// A queue that runs appended work in order and reports failures through <see cref="Error"/>.
    /// </summary>
    public interface ITaskQueue : IDisposable
    {
        Task AppendAsync(Action<CancellationToken> action);
        /// <summary>
        /// The params array lets one call pass any number of actions, and a single Task is returned
        /// for the whole group.
        /// </summary>
        Task ParallelAppendAsync(params Action<CancellationToken>[] actions);
        Task OptionalAppendAsync(Action<CancellationToken> action);
        Task OptionalParallelAppendAsync(params Action<CancellationToken>[] actions);
        Task CancelAppendAsync(Action<CancellationToken> action);
        Task OptionalCancelAppendAsync(Action<CancellationToken> action);
        Task CancelAsync();
        event EventHandler<ErrorEventArgs> Error;
        ITaskQueue Master { get; set; }
        event EventHandler ReleasedByMaster;
        void Complete(bool cancel);
        Task Completion { get; }
    }
}
