/*
 * Compares untyped objects by sortNumber when both are ISortNumber, and counts any other pair,
 * nulls included, as equal.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Cards.Documents {
	public class SortNumberSorter :IComparer {
		public int Compare(object x, object y) {
			if(x is ISortNumber && y is ISortNumber) {
				var xn= x as ISortNumber;
				var yn = y as ISortNumber;
				return xn.sortNumber.CompareTo(yn.sortNumber);
			}
			return 0;
		}
	}
}
