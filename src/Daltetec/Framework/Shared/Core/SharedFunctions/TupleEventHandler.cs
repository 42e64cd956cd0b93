/*
 * An event delegate whose arguments carry one typed Item, set only by the TupleEventArgs
 * constructor.
 */
using System;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public delegate void TupleEventHandler<T>(object sender, TupleEventArgs<T> e);

    /// <summary>
    /// Event arguments carrying one item.
    /// </summary>
    public class TupleEventArgs<T> : EventArgs
    {
        public TupleEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}
