/*
 * Document pairing a date with a decimal tax rate, both assigned through Set.
 */
using System;
using Calteto.Repository;

namespace Cards.Documents
{
	public class taxrate : TDocument
	{
		DateTime _date;
		public DateTime date { get => _date; set { Set(ref _date, value); } }
		decimal _rate;
		public decimal rate { get => _rate; set { Set(ref _rate, value); } }
	}
}
