/*
 * Wraps a Comparison<T> delegate so it can serve as both a generic and a non-generic comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CALREFEN.Common.Utility
{
    public class ComparisonComparer<T> : IComparer<T>, IComparer
    {
        private readonly Comparison<T> _comparison;

        public ComparisonComparer(Comparison<T> comparison)
        {
            _comparison = comparison;
        }

        public int Compare(T x, T y)
        {
            return _comparison(x, y);
        }

        public int Compare(object x, object y)
        {
            // The casts throw when an argument is not a T.
            return Compare((T) x, (T) y);
        }
    }
}
