/*
 * Base view model for an order screen whose orders carry item lists. It holds the selected order,
 * a text filter over the order list, and material type, size and grade aliases from a shared size
 * cache. Setting CurrentOrder runs SetCurrentOrder under Busy. That path calls the
 * CurrentOrderChanging hook, stores the order, loads its items, brings the order into view and
 * raises the properties that depend on it. Contact, prospect and read-only state are recomputed
 * from CurrentOrder on every read.
 */
namespace Cards.Material
{ 
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Documents;
	using Services;
	using DorriRio;
	using DorriRio.Interfaces;
	using System.Collections.ObjectModel;
	using Calteto.Repository;
	using Calteto.Tools;
	using Calteto.UI;
	using Calteto.UI.Tools;

	public abstract class OrderViewModel<TOrder, TItem, TProspect> :
		CardsSyncViewModelBase, IOrderViewModel,
		IHaveSizeCacheViewModel
		where TOrder : itemorderbase<TItem>, ISearchWords
		where TItem : orderitem
		where TProspect : prospect
	{
		ObservableCollection<string> mtypeAliases = new ObservableCollection<string>();

		public OrderViewModel(IMTypeMSizeCache sizeCache)
		{
			_sizeCache = sizeCache;
			
		}

		protected abstract Task LoadOrderItems();

		/// <summary>
		/// An empty filter passes every order, and a filter that parses as a long, such as "1042",
		/// passes only order 1042. Other text is lowercased and matched as a substring of any
		/// search word; Contains is case-sensitive, so a word stored as "Steel" does not match
		/// "steel".
		/// </summary>
		public bool PassFilter(string filter, TOrder po)
		{
			if (filter.IsEmpty())
				return true;

			long lng;

			if (long.TryParse(filter, out lng))
			{
				return po.number == lng;
			}

			filter = filter.ToLower();

			ISearchWords? searchWords = po as ISearchWords;
			if (searchWords == null)
				return false;

			return searchWords.SearchWords.Any(w => w.Contains(filter));
		}

		public ObservableCollection<string> MSizeAliases(string type)
		{
			return _sizeCache.MSizeAliases(type);
		}

		public ObservableCollection<string> MSizeGrades(string type, string size)
		{
			return _sizeCache.MSizeGrades(type, size);
		}

		/// <summary>
		/// Returns the shared collection at once; FillMTypeAliases is not awaited here, so the
		/// contents are replaced in place when the cache lookup completes.
		/// </summary>
		public IEnumerable<string> MTypeAliases()
		{
			FillMTypeAliases();
			return mtypeAliases;
		}

		internal void UpdateDates()
		{
			InternalUpdateDates(CurrentOrder);
		}
		/// <summary>
		/// A null order date becomes default(DateTime) on every item; nothing happens for a null
		/// order or one without items.
		/// </summary>
		internal void InternalUpdateDates(TOrder order)
		{
			if (order != null)
			{
				var a = order as orderbase;
				var co = (a as itemorderbase<TItem>)?.Items;
				if (co != null)
				{
					foreach (var i in co)
					{
						i.orderedOn = a.date ?? default(DateTime);
					}
				}
			}
		}

		private string? _currentFilter;
		
		public abstract Task Print();
		public abstract Task Preview();
		public abstract Task Design();
		protected async Task FillMTypeAliases()
		{
			var vals = await _sizeCache.GetMTypeAliases();

			// Duplicates are dropped before sorting; the ancillary names appended after are
			// neither sorted nor de-duplicated.
			vals = vals.Distinct().OrderBy(k => k, new StringNumericComparer()).ToList();

			mtypeAliases.Clear();
			mtypeAliases.AddRange(vals);
			mtypeAliases.AddRange(AncillaryFields.Names);
		}

		public void MovePartPrevious(TItem item)
		{
			if (item != null)
			{
				var order = (CurrentOrder as itemorderbase<TItem>);
				if (order != null)
				{
					ChildSorterEX.MovePartPrevious(order.Items, item);
				}
			}
		}

		public void MovePartNext(TItem item)
		{
			if (item != null)
			{
				var order = (CurrentOrder as itemorderbase<TItem>);
				if (order != null)
				{
					ChildSorterEX.MovePartNext(order.Items, item);
				}
			}
		}

		/// <summary>
		/// WTD as the filter for list of orders. Values it can take is order#, vendor or contact. 
		/// </summary>
		public string? CurrentFilter
		{
			get
			{
				return _currentFilter;
			}
			set
			{
				// Set returns true only on a real change, so assigning the same filter again
				// neither resets paging nor calls ShowMore.
				if (Set(ref _currentFilter, value))
				{
					// Once filter has changed, 
					// we'll need to traverse table again.

					_filterChanged = true;
					lastOrderFiltered = 0;

					ShowMore();
				}
			}
		}

		protected long lastOrder;

		protected long lastOrderFiltered;

		protected bool _filterChanged;
		
		protected TOrder? _currentOrder;
		protected IMTypeMSizeCache _sizeCache;

		public TOrder? CurrentOrder
		{
			get
			{
				return _currentOrder;
			}
			set
			{
				Busy(SetCurrentOrder,value);
			}
		}

		/// <summary>
		/// Called after current order set, but before notifications
		/// </summary>
		/// <param name="order"></param>
		protected virtual void CurrentOrderChanged(TOrder order)
		{
		}

		protected void StoreNewItem(TItem p)
		{
			Repository.StoreNew(p);
		}

		/// <summary>
		/// CurrentOrderChanging sees the incoming value while _currentOrder still holds the old
		/// one, and items load before any notification. CurrentOrderChanged runs last, after
		/// CurrentOrder and DisplayName are raised.
		/// </summary>
		async Task SetCurrentOrder(TOrder? value)
		{
			AddBusy();

			// Hands control back to the caller before any state changes; the rest of the switch
			// runs as a continuation.
			await Task.Yield();

			CurrentOrderChanging(value);

			_currentOrder = value;

			await OnOrderChanged();

			RaisePropertyChanged("CurrentOrder");
			RaisePropertyChanged("DisplayName");

			CurrentOrderChanged(CurrentOrder);

			RemoveBusy();
		}
		protected virtual void CurrentOrderChanging(TOrder? currentOrder)
		{

		}

		/// <summary>
		/// Items are loaded before the dependent properties are raised, because each of them is
		/// computed from CurrentOrder when read.
		/// </summary>
		protected async Task OnOrderChanged()
		{
			AddBusy();

			await Busy(LoadOrderItems);

			ActivateCurrentOrder();

			RaisePropertyChanged("IsReadOnly");
			RaisePropertyChanged("IsEditable");

			RaisePropertyChanged("CurrentProspect");
			RaisePropertyChanged("Contacts");

			RaisePropertyChanged("CurrentContact");

			RemoveBusy();
		}

		/// <summary>
		/// A flagged material has its size validated and its weight and cost updated from
		/// SizeCache. After that, ReCalc runs over the current order and all its items, whichever
		/// item was passed.
		/// </summary>
		public async Task Recalc(object? item = null)
		{

			if (item is IMaterial m)
			{
				if (m.NeedsCalculating || m.NeedsValidation)
				{
					await m.ValidateSize(SizeCache);
					await m.UpdateWeightSFCostAsync(SizeCache);
				}
			}

			if (CurrentOrder != null)
			{
				PurchaseOrderExtensions.ReCalc(CurrentOrder, CurrentOrder.Items);
			}
		}

		#region ListView
		public System.Collections.ObjectModel.ReadOnlyObservableCollection<TOrder> Orders
		{
			get
			{
				return Repository.DocumentSet<TOrder>();
			}
		}
		#endregion

		#region List View interactions

		/// <summary>
		/// Purpose of this is just to ensure the item is visible, 
		/// when it's selected on the list.
		/// </summary>
		private void ActivateCurrentOrder()
		{
			// Uses the first PoView bound to this view model; nothing happens when none is open or
			// its list content is not an OrderSummary.
			var poViews = GetViews<PoView>();
			var poView = poViews.FirstOrDefault();

			if (poView != null)
			{
				var orderSummary
 = poView.poList.Content as OrderSummary;

				if (orderSummary != null)
				{
					// Make sure the item is loaded into view

					orderSummary.poTree.BringItemIntoView(CurrentOrder);
				}
			}
		}

		#endregion

		public virtual string FilterWatermark
		{
			get
			{
				return "Enter Order# or Vendor";
			}
		}

		public abstract ObservableCollection<contact> Contacts { get; }

		public contact? CurrentContact
		{
			get
			{
				// Null when there is no order, no contact link, or no entry in Contacts with that
				// Id.
				string? id = CurrentOrder?.contact?.Id;
				if (id != null)
					return Contacts?.FirstOrDefault(v => v.Id == id);
				else
					return null;
			}

			set
			{
				// Writes are dropped while busy, so a value pushed by bindings during an order
				// switch does not replace the order's contact.
				if (CurrentOrder != null && NotBusy)
				{
					CurrentOrder.contact = new contactLink(value);

					RaisePropertyChanged("CurrentContact");
				}
			}
		}
		public TProspect? CurrentProspect
		{
			get
			{
				return Prospects?.FirstOrDefault(v => v.Id == CurrentOrder?.GetProspect()?.Id);
			}

			set
			{
				if (CurrentOrder != null)
				{
					CurrentOrder.SetProspect(value);

					// Contacts is raised as well, so bindings reread the contact list after the
					// prospect changes.
					RaisePropertyChanged("Contacts");
					RaisePropertyChanged("CurrentProspect");
				}
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return CurrentOrder == null || !CanEdit;

			}
		}

		public bool IsEditable
		{
			get
			{
				return !IsReadOnly;
			}
		}

		public System.Collections.ObjectModel.ReadOnlyObservableCollection<TProspect>
			Prospects
		{
			get
			{
				return Repository.CacheDocumentSet<TProspect>();
			}
		}

		public IMTypeMSizeCache SizeCache { get => _sizeCache; }

		public void EnterShowMore()
		{
			ShowMore();
		}

		public abstract void ShowMore();
	}
}
