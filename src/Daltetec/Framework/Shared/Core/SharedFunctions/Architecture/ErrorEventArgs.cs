/*
 * Event arguments carrying one exception, set once by the constructor and read through Error.
 */
using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions.Architecture
{
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; private set; }
    }
}
