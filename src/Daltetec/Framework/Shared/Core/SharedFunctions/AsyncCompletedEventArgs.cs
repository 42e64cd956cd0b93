using System;
using System.ComponentModel;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// You can use this EventArgs class to implement "Completed" Events without memory leakage problems.
    /// This class implement the "Result" Property.
    /// If you cached a exception you should call RaiseExceptionIfNecessary before unsing the Result value.
    /// </summary>
    public class AsyncCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        private T _Result;

        public AsyncCompletedEventArgs(T result, Exception error, Boolean cancelled, Object userState)
            : base(error, cancelled, userState)
        {
            _Result = result;
        }

        /// <summary>
        /// Throws the stored error when there is one, or when the operation was cancelled, so a
        /// result is never read from a failed operation.
        /// </summary>
        public T Result { get { RaiseExceptionIfNecessary(); return _Result; } }
    }
}
