/*
 * Defines a vendor work order and its line items. The order reports a Vendor business type and
 * exposes the base business link as vender.
 */
#nullable enable
using Calteto.Repository;

namespace Cards.Documents;

[SyncGroup("WorkOrders")]
[SyncGroup("WorkOrders", "number")]
public class workorder : itemorderbase<workorderitem>, IWorkOrder
	{
	public override BusinessType BusinessType() => Cards.Documents.BusinessType.Vendor;

	public businessLink vender
		{
		get => _business;
		set => Set(ref _business, value);
		}
	}

[SyncGroup("WorkOrders", "number")]
public class workorderitem : orderitem, IWorkOrderItem
	{
	private string? _heatnumber;

	public workorderitem()
		{
		}

	public workorderitem(part p) : base(p)
		{
		}

	/// <summary>
	/// Shows as WO#, then the number, then DispayMark.
	/// </summary>
	public override string DisplayDescription => $"WO# {number} {DispayMark}";

	public string? heatnumber
		{
		get => _heatnumber;
		set => Set(ref _heatnumber, value);
		}
	}
