/*
 * Wraps a jobExtraPrice document for binding: most properties pass straight through, and the
 * document's change notifications are raised again as this object's own. Changing RoundPrice or
 * PriceType triggers Recalculate. Recalculate finds the parent job extra and recalculates it. It
 * then writes or deletes its schedule-of-values (SOV) entry according to the price type, and runs
 * the owning job through the material calculator. Last, it copies the rounding flag onto the SOV
 * price. Dispose removes the handler registered in the constructor, so it should be called when
 * the wrapper is no longer used.
 */
using Newtonsoft.Json;
using System.ComponentModel;
using System.Reactive.Linq;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public class JobExtraPriceViewModel : INotifyPropertyChanged, IComparable, IHaveLocator, IDisposable
{
	public event PropertyChangedEventHandler? PropertyChanged;
    private readonly jobExtraPrice price;
    private ILocator _loc;
    private MaterialPartCalculator _calculator;
    WeakPropertyChangedHandler _propertychange;
    
    public JobExtraPriceViewModel(jobExtraPrice p, ILocator loc, MaterialPartCalculator calc)
    {
		_calculator = calc;
                _loc = loc;
		price = p;

		// Construction fails with a plain Exception when the price reports no repositories.
		if (!price.AnyRepositories()) { throw new Exception("Job Extra Repositories are none"); }

        // The handler registered here is removed again in Dispose.
        _propertychange = new WeakPropertyChangedHandler();
        _propertychange.AddHandler(p, OnPropertyChanged);
    }

    void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
		// The sender becomes this view model while the property name is kept, so bindings on the
		// wrapper see changes made directly to the document.
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
	}

    public jobExtraPrice Document => price;
    public string Id => price.Id;
    public string Name
    {
        get => price.Name;
        set => price.Name = value;
    }
    public bool IsBase
	{
		get => price.IsBase;
		set => price.IsBase = value;
	}
	public bool IncludeInBase
	{
		get => price.IncludeInBase;
		set => price.IncludeInBase = value;
	}
	public bool fob
	{
		get => price.fob;
		set => price.fob = value;
	}
	public bool IsActive
	{
		get => price.IsActive;
		set => price.IsActive = value;
	}
	public decimal DisplayPrice => price.DisplayPrice;
    public bool RoundPrice
    {
        get => price.RoundPrice;
        set
        {
            // Recalculation runs only on an actual change; assigning the current value does
            // nothing.
            if (!Equals(price.RoundPrice, value))
            {
                price.RoundPrice = value;
                Recalculate();
            }
        }
    }
    public string? JobType
    {
        get => price.JobType;
        set => price.JobType = value;
    }
    public ExtraPriceType? PriceType
	{
		get => price.PriceType;
		set
		{
			if (!Equals(price.PriceType, value))
			{
				price.PriceType = value;
				Recalculate();
			}
		}
	}

    public ILocator Locator => _loc;

    /// <summary>
    /// Nothing happens when the parent document is not an IJobExtra. The rounding flag is copied
    /// after RecalcJobExtra, so an SOV price written during that pass also receives it.
    /// </summary>
    public async Task Recalculate()
	{
		var p = price.GetParentDoc();
        if (p is IJobExtra jex)
        {
            await RecalcJobExtra(jex, price);
            UpdateSOVRounded(jex, price);
		}
    }

    /// <summary>
    /// The price, job type, accepted state and percent complete are refreshed before the SOV is
    /// updated. The material calculator runs last and is skipped when the extra has no job.
    /// </summary>
    internal async Task RecalcJobExtra(IJobExtra jex, IJobExtraPrice bp)
    {
		jobEX.RecalcPrice(jex);
		jobEX.RefreshJobType(jex);
		jobEX.SyncAcceptedFromPrices(jex, _loc);
		jobEX.RecalcPercentComplete(jex, _loc);
                await UpdateSOV(jex, bp);
                var j = jobEX.Job(jex, _loc);
		if (j != null) { await _calculator.Process(j); }
	}



    /// <summary>
    /// When the price has no SOV price, nothing changes.
    /// </summary>
    private void UpdateSOVRounded(IJobExtra jex, IJobExtraPrice bp)
    {
		var s = bp.GetSOVPrice(_loc);
		if (s != null) { s.RoundPrice = bp.RoundPrice; }
	}

	/// <summary>
	/// ACCEPTED and CREDIT write the SOV from the linked bid price, with true marking a credit. Any
	/// other type, including null, deletes the existing SOV price and its children. The owning job
	/// is reloaded and recalculated afterwards.
	/// </summary>
	public async Task UpdateSOV(IJobExtra jex, IJobExtraPrice bp)
	{
		switch (bp.PriceType)
		{
			case ExtraPriceType.ACCEPTED:
				var debit = await GetBidPrice();
				if (debit != null)
				{
                        jobEX.UpdateSOV(jex, debit, _loc, false);
				}
				break;
				
			case ExtraPriceType.CREDIT:
				var credit = await GetBidPrice();
				if (credit != null)
				{
					jobEX.UpdateSOV(jex, credit, _loc, true);
				}
				break;
				
			default:
				var p = bp.GetSOVPrice(_loc);
				if (p != null)
				{
					DeleteItem(p);
				}
				break;
		}
		if (jex != null)
		{
			var j = jobEX.Job(jex, _loc);
			if (j != null) { jobEX.ReloadAndRecalc(j, _loc); }
		}

		// Every IDocument in the loaded set is stored in the job extra, and the last bidPrice
		// among them is returned. When the load returns documents but no bidPrice, the bid price
		// is loaded by id directly. An empty load returns null without that fallback.
		async Task<bidPrice?> GetBidPrice()
		{
			var service = _loc.Current.Resolve<IBidFunctionService>();
			var loaded = await service.LoadBidPrice(bp.bidPriceId);
			bidPrice? found = null;
			foreach (var o in loaded)
			{
				if (o is IDocument doc)
				{
					jex.StoreDocument(doc, Locator);
					if (o is bidPrice bid) { found = bid; }
				}
			}
			if (loaded.Any() && found == null)
			{
				found = await service.LoadAsync<bidPrice>(bp.bidPriceId, null);
				if (found != null)
				{
					jex.StoreDocument(found, Locator);
				}
			}
			return found;
		}
	}


    internal void DeleteItem(ISOV p)
    {
		if (p != null)
		{
			// Children are deleted recursively before the item itself, so a group's descendants go
			// first.
			foreach (var i in sovEX.SOVChildren(p, _loc).FinalizeList())
            {
                DeleteItem(i);
			}
		}
		else if (p is ISOVVM vm)
		{
			if (vm.Document is ISOV i)
			{
				DeleteItem(i);
				return;
			}
        }
		// The item is deleted through the Delete of whichever of these concrete types it is; an
		// ISOV of any other type is left in place.
		if (p is sovPrice sp)
		{
			sp.Delete(Locator);
		}
		if (p is sovGroup sg)
		{
			sg.Delete(Locator);
		}
		if (p is sovPart sh)
		{
			sh.Delete(Locator);
		}
		if (p is sovLink sj)
		{
			sj.Delete(Locator);
		}
		if (p is sovNest sv)
		{
			sv.Delete(Locator);
		}
		if (p is jobSOV sb)
		{
			sb.Delete(Locator);
		}
    }




    /// <summary>
    /// Orders by Id against price documents or other view models, e.g. Id "A" against "B" gives a
    /// negative result. Any other object, including null, always gives -1.
    /// </summary>
    public int CompareTo(object? obj)
    {
		if (obj is IJobExtraPrice iex) { return Id.CompareTo(iex.Id); }
		if (obj is JobExtraPriceViewModel vm) { return Id.CompareTo(vm.Id); }
		return -1;
	}

	/// <summary>
	/// Only the locator is replaced; the calculator and the property-change registration stay as
	/// they were.
	/// </summary>
	public void SetLocator(ILocator locator)
	{
		_loc = locator;
	}

	public void Dispose()
	{
		_propertychange.RemoveHandler(price, OnPropertyChanged);
	}
}
