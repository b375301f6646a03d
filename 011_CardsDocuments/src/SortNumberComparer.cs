/*
 * Orders bid items by ascending sortNumber, places null items before all others and treats two
 * nulls as equal.
 */
using System;
using System.Collections.Generic;

namespace Cards.Documents {
	public class SortNumberComparer :IComparer<IBidItem> {
		public int Compare(IBidItem x, IBidItem y) {
			if(x is null && y is null)
				return 0;
			if(x is null )
				return -1;
			if(y is null )
				return 1;
			return x.sortNumber.CompareTo(y.sortNumber);
		}
	}
}
