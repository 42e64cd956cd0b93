using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
  /// <summary>
  /// Runs an action on a pool thread and reports progress and completion through AsyncOperation, so
  /// the events reach the caller's synchronization context. Handlers are grouped per action
  /// delegate and tasks are keyed by user state.
  /// </summary>
  public abstract class SimpleEventbasedAsyncPatternBase
  {

    /// <summary>
    /// the locking object
    /// </summary>
    readonly HybridDictionary _UserStateToAsyncOperation = new HybridDictionary();

    readonly HybridDictionary _ActionToEventContainer = new HybridDictionary();
    readonly HybridDictionary _UserStateToEventContainer = new HybridDictionary();

    class EventContainer
    {
      public event ProgressChangedEventHandler ProgressChanged;
      public void OnProgressChanged(Object state)
      {
        if (ProgressChanged != null)
        {
          ProgressChanged(this, (ProgressChangedEventArgs)state);
        }
      }

      public event AsyncCompletedEventHandler Completed;
      public void OnCompleted(Object state)
      {
        if (Completed != null)
        {
          Completed(this, (AsyncCompletedEventArgs)state);
        }
      }
    }

    //delegate to allow asynchronous execution using the threadpool - we don't want/care about a completed method so pass null as the last parameter
    delegate void ExecuteIfNotCanceledCallback(AsyncOperation asyncOp, Action<Object> action);


    /// <summary>
    /// Blocks until the action completes, then rethrows its exception. The fresh Guid as user state
    /// means the handler ignores completions of other runs of the same action.
    /// </summary>
    protected void Execute(Action<Object> action)
    {
      AsyncCompletedEventArgs resultEventArgs = null;

      using (ManualResetEventSlim completedEvent = new ManualResetEventSlim(false))
      {
        //to support - multiple tasks in calling class simultaneously
        Object userState = Guid.NewGuid();

        AsyncCompletedEventHandler completedHandler = null;
        completedHandler = (o, e) =>
        {
          if (userState == e.UserState)
          {
            resultEventArgs = e;
            completedEvent.Set();
          }
        };

        // The handler is registered before starting, so a fast completion cannot be missed.
        RegisterCompleted(action, completedHandler);

        // Without the caller's synchronization context the completion is raised on a pool thread,
        // as the caller's thread is blocked below.
        var synchronizationContext = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(null);
        try
        {
          ExecuteAsync(userState, action);
        }
        finally
        {
          SynchronizationContext.SetSynchronizationContext(synchronizationContext);
        }

        completedEvent.Wait();

        UnregisterCompleted(action, completedHandler);
      }

      if (resultEventArgs.Error != null)
      {
        throw resultEventArgs.Error;
      }
    }

    protected void ExecuteAsync(Object userState, Action<Object> action)
    {
      // Create an AsyncOperation for startDelegate.
      AsyncOperation asyncOp = AsyncOperationManager.CreateOperation(userState);

      // Multiple threads will access the task dictionary,
      // so it must be locked to serialize access.
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        // User state must be unique among running tasks; a duplicate throws before anything
        // starts.
        if (this._UserStateToAsyncOperation.Contains(userState))
        {
          throw new ArgumentException("userState parameter must be unique", "userState");
        }

        //lock the dictionary until we insert our operation:
        this._UserStateToAsyncOperation[userState] = asyncOp;

      }

      // Start the asynchronous operation.
      ExecuteIfNotCanceledCallback executeDelegate = new ExecuteIfNotCanceledCallback(ExecuteIfNotCanceled);
      // Delegate BeginInvoke runs the work on the thread pool. No callback is passed, and
      // EndInvoke is never called.
      executeDelegate.BeginInvoke(asyncOp, action, null, null);
    }


    /// <summary>
    /// A task with no entry counts as canceled. This covers unknown states and tasks that already
    /// finished.
    /// </summary>
    protected bool TaskCanceled(object userState)
    {
      // Find the task's AsyncOperation object, it it exists.
      AsyncOperation asyncOp;
      lock (this._UserStateToAsyncOperation.SyncRoot)
        asyncOp = this._UserStateToAsyncOperation[userState] as AsyncOperation;

      return asyncOp == null;
    }

    /// <summary>
    /// Returns true, meaning canceled or finished, when nothing was posted. It returns false after
    /// a successful post.
    /// </summary>
    protected bool Post<T>(Object userState, Action<T> action, T arg)
    {

      //if the task was canceled, we don't want to call "Post" as the AsyncOperation will have been cleaned up
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        if (this._UserStateToAsyncOperation.Contains(userState))
        {
          ((AsyncOperation)this._UserStateToAsyncOperation[userState]).Post((x) => action((T)x), arg);
          return false;
        }
        return true;
      }


    }

    protected bool Post(Object userState, Action action)
    {
      return Post<object>(userState, (x) => action(), null);
    }

    /// <summary>
    /// A missing event container means the action has already returned or never started. Callers
    /// should stop when this returns true.
    /// </summary>
    protected bool PostProgress(object userState, int progressPercentage)
    {
      EventContainer target;
      lock (this._UserStateToAsyncOperation.SyncRoot)
        target = _UserStateToEventContainer[userState] as EventContainer;
      if (target != null)
      {
        return Post(userState, target.OnProgressChanged, new ProgressChangedEventArgs(progressPercentage, userState));
      }

      //if we can't find the target, then it was probably removed to post the completed message which would mean its been canceled - either prematurely or late
      //return true if it was canceled - this would mean the caller should abandon futher processing
      return TaskCanceled(userState);
    }

    /// <summary>
    /// Cancellation only removes the entry. The running action sees it on its next TaskCanceled or
    /// Post check and is never interrupted.
    /// </summary>
    public void CancelAsync(object userState)
    {
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        AsyncOperation asyncOp = this._UserStateToAsyncOperation[userState] as AsyncOperation;
        if (asyncOp != null)
        {
          this._UserStateToAsyncOperation.Remove(userState);
        }
      }

    }

    private void ExecuteIfNotCanceled(AsyncOperation asyncOperation, Action<object> action)
    {
      Exception exception = null;

      // Check that the task is still active
      // The operation may have been canceled before
      // the thread was scheduled.
      if (!TaskCanceled(asyncOperation.UserSuppliedState))
      {
        try
        {
          // Add throws if the state is already mapped. That exception is caught here and reported
          // as the task's error.
          lock (this._UserStateToAsyncOperation.SyncRoot)
            _UserStateToEventContainer.Add(asyncOperation.UserSuppliedState, _ActionToEventContainer[action]);
          action(asyncOperation.UserSuppliedState);
          lock (this._UserStateToAsyncOperation.SyncRoot)
            _UserStateToEventContainer.Remove(asyncOperation.UserSuppliedState);
        }
        catch (Exception ex)
        {
          //wrap the exception so that its available in the completion
          exception = ex;
          lock (this._UserStateToAsyncOperation.SyncRoot)
            _UserStateToEventContainer.Remove(asyncOperation.UserSuppliedState);
        }
      }

      // Complete the task. 
      CompletionMethod(exception, TaskCanceled(asyncOperation.UserSuppliedState), asyncOperation, action);

    }

    // Utility method for clearing the task data structures.
    private void CompletionMethod(Exception exception, bool canceled, AsyncOperation asyncOperation, Action<object> action)
    {
      // If the task was not previously canceled,
      // remove the task from the lifetime collection.
      if (!canceled)
      {
        lock (this._UserStateToAsyncOperation.SyncRoot)
        {
          this._UserStateToAsyncOperation.Remove(asyncOperation.UserSuppliedState);
        }
      }

      AsyncCompletedEventArgs completionArgs = new AsyncCompletedEventArgs(exception, canceled, asyncOperation.UserSuppliedState);

      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        if (this._ActionToEventContainer != null && this._ActionToEventContainer.Contains(action))
        {
          // PostOperationCompleted ends the AsyncOperation. No Post is allowed on it afterwards.
          asyncOperation.PostOperationCompleted(((EventContainer)this._ActionToEventContainer[action]).OnCompleted, completionArgs);
        }
        else
        {//if there are no completed handlers - still perform the OperationCompleted to clean up the AsyncOperation stuff:
          asyncOperation.OperationCompleted();
        }
      }
    }

    protected void RegisterCompleted(Action<Object> action, AsyncCompletedEventHandler value)
    {
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        if (!_ActionToEventContainer.Contains(action))
        {
          _ActionToEventContainer.Add(action, new EventContainer());
        }
        ((EventContainer)_ActionToEventContainer[action]).Completed += value;
      }
    }

    /// <summary>
    /// Throws if no container was ever registered for this action.
    /// </summary>
    protected void UnregisterCompleted(Action<Object> action, AsyncCompletedEventHandler value)
    {
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        ((EventContainer)_ActionToEventContainer[action]).Completed -= value;
      }
    }

    protected void RegisterProgressChanged(Action<Object> action, ProgressChangedEventHandler value)
    {
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        if (!_ActionToEventContainer.Contains(action))
        {
          _ActionToEventContainer.Add(action, new EventContainer());
        }
        ((EventContainer)_ActionToEventContainer[action]).ProgressChanged += value;
      }
    }

    protected void UnregisterProgressChanged(Action<Object> action, ProgressChangedEventHandler value)
    {
      lock (this._UserStateToAsyncOperation.SyncRoot)
      {
        ((EventContainer)_ActionToEventContainer[action]).ProgressChanged -= value;
      }
    }


  }


}
