using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    /// <summary>
    /// This is a helper class intended to allow one time sequencial or syncrhonized execution of an action.
    /// </summary>
    public class OnceExecutor
    {
        private object _InitializationLock = new object();
        private Action _Action;
        private bool _HasExecuted = false;

        /// <summary>
        /// Initializes a new instance of the OnceExecutor class.
        /// </summary>
        /// <param name="action">The action to be executed.</param>
        public OnceExecutor(Action action)
        {
            _Action = action;
        }

        /// <summary>
        /// Executes the action provided in the constructor in a sequential/thread safe fashion.
        /// Synchronized multi threaded access to this method will result in only one thread initializing and all
        /// others waiting until initialization has been performed.
        /// Exceptions thrown in the Action provided in the constructor result in the exception beeing propegated
        /// to every calling thread.
        /// </summary>
        public void Execute()
        {
            // Callers that arrive while the action is running block here until it finishes.
            lock (_InitializationLock)
            {
                if (_HasExecuted)
                    return;

                _Action();
                // The flag is set only after the action succeeds. If it throws, the next caller
                // runs the action again and may get its own exception.
                _HasExecuted = true;
            }
        }
    }
}
