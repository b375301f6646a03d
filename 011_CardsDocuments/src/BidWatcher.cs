/*
 * Recalculates bid parts and groups when their quantities change by subscribing to property
 * changes on the locator's part and group caches. A part's quanPer change updates its quantity
 * using the new value. A part's quan change updates its weight and cost, and a group's quan change
 * updates its total quantity. Every handler skips senders that are deserializing or mapping, so
 * loading data does not trigger recalculation.
 */
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using Calteto.Repository;

namespace Cards.Documents
{
	public class BidWatcher
		: IDisposable
	{
		public BidWatcher(ILocator loc, bid bid)
		{
			this.loc = loc;
			_bid = bid;
			IDisposable d = loc.GetCache<bidPart>().Connect().WhenPropertyChanged(p => p.quanPer).Subscribe(partQuanChanged);
			disposables.Add(d);

			IDisposable d1 = loc.GetCache<bidPart>().Connect().WhenPropertyChanged(p => p.quan).Subscribe(partTotalQuanChanged);
			disposables.Add(d1);

			IDisposable d2 = loc.GetCache<bidGroup>().Connect().WhenPropertyChanged(p => p.quan).Subscribe(groupQuanChanged);
			disposables.Add(d2);
		}

		private async void partTotalQuanChanged(PropertyValue<bidPart, int> prop)
		{
			bidPart p = prop.Sender;
			if (p.IsDeserializing || p.IsMapping)
				return;
			await p.UpdateWeightSFCostAsync(loc);
		}

		private void groupQuanChanged(PropertyValue<bidGroup, int> prop)
		{
			bidGroup g = prop.Sender;
			if (g.IsDeserializing || g.IsMapping)
				return;
			g.UpdateTotalQuan(loc);
		}

		private List<IDisposable?> disposables = new List<IDisposable?>();
		private bid _bid;
		private ILocator loc;

		public void Dispose()
		{
			foreach (IDisposable? item in disposables)
				item?.Dispose();
		}

		private async void partQuanChanged(PropertyValue<bidPart, int> prop)
		{
			bidPart p = prop.Sender;
			if (p.IsDeserializing || p.IsMapping)
				return;
			await p.UpdateQuan(prop.Value, loc);
		}
	}
}
