/*
 * Orders ISortNumber items by ascending sortNumber, and treats the pair as equal when either side
 * is null.
 */
using System;
using System.Collections.Generic;

namespace Cards.Documents {
	public class ISortNumberSorter :IComparer<ISortNumber> {
		public int Compare(ISortNumber x, ISortNumber y) {

			if(x is not null && y is not null) {
				return x.sortNumber.CompareTo(y.sortNumber);
			}
			return 0;
		}
	}
}
