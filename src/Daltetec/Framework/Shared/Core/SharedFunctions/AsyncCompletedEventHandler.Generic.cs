using System.ComponentModel; 

namespace Daltetec.Framework.Shared.Core.SharedFunctions 
{
    // ***********************************************************************
    /// <summary>
    /// Usage notes
    /// In your proxy class define an AsyncCompleted event using AsyncCompletedEvent<T>.
    /// In the handler for this event access the Result property from the AsyncCompletedEventsArgs<T>.
    /// No asynchronous completion role is specified for AsyncCompletedEventArgs<T>.
    /// This means that the PrepareAsyncCompletion and FromCompletionState methods are not usable.
    /// 
    /// 1. Generic version of AsyncCompletedEventHandler class. 
    /// 2. Defines the Async Events handlers.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="sender">The sender.</param>
    /// <param name="args">The <see cref="AsyncCompletedEventArgs{T}"/> instance containing the event data.</param>
    public delegate void AsyncCompletedEventHandler<T>(object sender, AsyncCompletedEventArgs<T> args);
} 
