/*
 * Orders items by the string the selector picks, using one shared Calteto.Tools.NaturalComparer.
 * Nulls sort first and two nulls are equal, so the selector is never called on null.
 */
using System.Collections;
using DynamicData.Binding;
using Calteto.Tools;
using System;
using System.Collections.Generic;

namespace Calteto.Repository
{
    internal class NaturalComparer<T> : IComparer<T>
    {
        Func<T, string?> _selector;
        private static Calteto.Tools.NaturalComparer comp = new Calteto.Tools.NaturalComparer();
        public NaturalComparer(Func<T, string?> selector) { _selector=selector; }

        public int Compare(T? x, T? y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            return comp.Compare(_selector(x!), _selector(y!));
        }
    }
}
