/*
 * Progress event arguments that carry a text message alongside the percentage and user state.
 */
using System.ComponentModel;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class ProgressChangedWithMessageEventArgs : ProgressChangedEventArgs
    {
        public string Message { get; private set; }

        public ProgressChangedWithMessageEventArgs(string message, int progressPercentage, object userState)
            : base(progressPercentage, userState)
        {
            this.Message = message;
        }
    }
}
