/*
 * Wraps a comparison delegate as an IComparer<T>, so a lambda can be passed wherever a comparer
 * object is required.
 */
using System;
using System.Collections.Generic;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class FuncComparer<T> : IComparer<T>
    {
        private Func<T, T, int> _Compare;

        public FuncComparer(Func<T, T, int> compare)
        {
            _Compare = compare;
        }

        public int Compare(T x, T y)
        {
            return _Compare(x, y);
        }
    }
}
