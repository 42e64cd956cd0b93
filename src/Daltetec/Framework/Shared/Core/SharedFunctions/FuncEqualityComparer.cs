/*
 * Builds an EqualityComparer from two delegates, so collections and LINQ can compare T by
 * caller-defined rules.
 */
using System;
using System.Collections.Generic;

namespace Daltetec.Framework.Shared.Core.SharedFunctions
{
    public class FuncEqualityComparer<T> : EqualityComparer<T>
    {
        private Func<T, T, bool> _Equals;
        private Func<T, int> _GetHashCode;
        /// <summary>
        /// getHashCode must return equal values for items that equals treats as equal.
        /// </summary>
        public FuncEqualityComparer(Func<T, T, bool> equals, Func<T, int> getHashCode)
        {
            _Equals = equals;
            _GetHashCode = getHashCode;
        }
        public override bool Equals(T x, T y)
        {
            return _Equals(x, y);
        }
        public override int GetHashCode(T obj)
        {
            return _GetHashCode(obj);
        }
    }
}
