/*
 * View-models that expose a baseGroup or baseLink document on top of CalculationVM, each property
 * casting the wrapped doc and reading or writing its field directly. Most group properties are
 * plain pass-throughs with no side effects. The quan setter is the exception: it recomputes
 * totalquan and then runs a fast recalculation through the locator. Computed values such as hour
 * totals, grandtotal and GlueText are forwarded on each access, with no caching in this class.
 */
using System;
using Calteto.Repository;

namespace Cards.Documents
{
	/// <summary>
	/// T must be a baseGroup that is also a calculation and a document, so the casts of doc to
	/// baseGroup below match when doc holds the document given to the constructor.
	/// </summary>
	public abstract class baseGroupVM<T> : CalculationVM<T>, IBaseGroupVM
		where T : baseGroup, ICalculation, IDocument
	{
		public baseGroupVM(T _doc, ILocator loc):base(_doc, loc)
		{
		}
		/// <summary>
		/// The overload taking only a locator passes no document on to CalculationVM.
		/// </summary>
		public baseGroupVM(ILocator loc) : base(loc)
		{
		}
		/// <summary>
		/// Adds nothing to the base handling; group property changes get the same actions
		/// CalculationVM returns.
		/// </summary>
		protected override Action<ILocator> PropertyChangedAction(string property)
		{
			return base.PropertyChangedAction(property);
		}
		public decimal weight { get => ((baseGroup)doc).weight; set => ((baseGroup)doc).weight = value; }
		public decimal DisplayPrice => ((baseGroup)doc).DisplayPrice;
		public bool NeedsAttention { get => ((baseGroup)doc).NeedsAttention; set => ((baseGroup)doc).NeedsAttention = value; }
		/// <summary>
		/// Read through a TDocument cast rather than baseGroup, unlike the neighbouring properties.
		/// </summary>
		public override string DisplayDescription => ((TDocument)doc).DisplayDescription;
		public string notes { get => ((baseGroup)doc).notes; set => ((baseGroup)doc).notes = value; }
		public string reference { get => ((baseGroup)doc).reference; set => ((baseGroup)doc).reference = value; }
		public bool hold { get => ((baseGroup)doc).hold; set => ((baseGroup)doc).hold = value; }
		public decimal FieldHoursPer { get => ((baseGroup)doc).FieldHoursPer; set => ((baseGroup)doc).FieldHoursPer = value; }
		public HoursType FieldHoursType { get => ((baseGroup)doc).FieldHoursType; set => ((baseGroup)doc).FieldHoursType = value; }
		public HoursOT FieldHoursOT { get => ((baseGroup)doc).FieldHoursOT; set => ((baseGroup)doc).FieldHoursOT = value; }
		public HoursOT ShopHoursOT { get => ((baseGroup)doc).ShopHoursOT; set => ((baseGroup)doc).ShopHoursOT = value; }
		public HoursFormula FieldHoursFormula { get => ((baseGroup)doc).FieldHoursFormula; set => ((baseGroup)doc).FieldHoursFormula = value; }
		public HoursFormula ShopHoursFormula { get => ((baseGroup)doc).ShopHoursFormula; set => ((baseGroup)doc).ShopHoursFormula = value; }
		public bool SeparatePrice { get => ((baseGroup)doc).SeparatePrice; set => ((baseGroup)doc).SeparatePrice = value; }
		public string mark { get => ((baseGroup)doc).mark; set => ((baseGroup)doc).mark = value; }
		public string name { get => ((baseGroup)doc).name; set => ((baseGroup)doc).name = value; }

		/// <summary>
		/// The only setter here that triggers recalculation. The new quan is stored first, then
		/// totalquan is recomputed from the document via the locator, and finally FastRecalculate
		/// runs on this view-model, so both steps see the updated quantity.
		/// </summary>
		public int quan
		{
			get => ((baseGroup)doc).quan;
			set
			{
				((baseGroup)doc).quan = value;
				((baseGroup)doc).totalquan = bidGroupEX.TotalQuan((IBaseGroup)doc, Locator);
				// Runs after totalquan is written, so any use of the total in the recalculation
				// sees the fresh value.
				calculationEX.FastRecalculate(this, Locator);
			}
		}
		/// <summary>
		/// Writes the total straight through with no recalculation; a later quan assignment
		/// overwrites it with the computed value.
		/// </summary>
		public int totalquan { get => ((baseGroup)doc).totalquan; set => ((baseGroup)doc).totalquan = value; }
		public decimal ShopHoursPer { get => ((baseGroup)doc).ShopHoursPer; set => ((baseGroup)doc).ShopHoursPer = value; }
		public HoursType ShopHoursType { get => ((baseGroup)doc).ShopHoursType; set => ((baseGroup)doc).ShopHoursType = value; }
		public string TotalShopHoursStr => ((baseGroup)doc).TotalShopHoursStr;
		public string TotalFieldHoursStr => ((baseGroup)doc).TotalFieldHoursStr;
		public decimal TotalShopHours => ((baseGroup)doc).TotalShopHours;
		public decimal TotalFieldHours => ((baseGroup)doc).TotalFieldHours;
		public decimal GrandTotalFieldHours => ((baseGroup)doc).GrandTotalFieldHours;
		public decimal GrandTotalShopHours => ((baseGroup)doc).GrandTotalShopHours;
		/// <summary>
		/// TotalPrice is writable here, while grandtotal below is read-only.
		/// </summary>
		public decimal TotalPrice { get => ((baseGroup)doc).TotalPrice; set => ((baseGroup)doc).TotalPrice = value; }
		public decimal grandtotal => ((baseGroup)doc).grandtotal;
		public decimal childFieldHours { get => ((baseGroup)doc).childFieldHours; set => ((baseGroup)doc).childFieldHours = value; }
		public decimal childShopHours { get => ((baseGroup)doc).childShopHours; set => ((baseGroup)doc).childShopHours = value; }
		public ObservableDocumentCollection<Attachment> Attachments { get => ((baseGroup)doc).Attachments; set => ((baseGroup)doc).Attachments = value; }
		public ObservableDocumentCollection<Glue> Glue { get => ((baseGroup)doc).Glue; set => ((baseGroup)doc).Glue = value; }
		/// <summary>
		/// Built by DocumentGlueEX from this view-model on each read, not stored.
		/// </summary>
		public string GlueText => DocumentGlueEX.GetGlueText(this);
		/// <summary>
		/// setQuanTo1 defaults to true. The call goes straight to the document, so the quan
		/// setter's recalculation chain is not triggered.
		/// </summary>
		public void SetAsNew(user u, bool setQuanTo1 = true)
		{
			((baseGroup)doc).SetAsNew(u, setQuanTo1);
		}
		/// <summary>
		/// Returns the document's task without awaiting it; callers must await it to observe
		/// completion or errors.
		/// </summary>
		public System.Threading.Tasks.Task UpdateTotalQuan(ILocator loc)
		{
			return ((baseGroup)doc).UpdateTotalQuan(loc);
		}
	}

	/// <summary>
	/// Link counterpart, where T only needs to be a baseLink; the members forward the circularity
	/// flag, linkId, grandtotal and multiplier to the document.
	/// </summary>
	public abstract class baseLinkVM<T> : CalculationVM<T>, IBaseLinkVM
		where T : baseLink
	{
		/// <summary>
		/// Constructors are protected, so only derived view-models can create one.
		/// </summary>
		protected baseLinkVM(T doc, ILocator loc):base(doc, loc)
		{
		}
		protected baseLinkVM(ILocator loc) : base(loc)
		{
		}

		/// <summary>
		/// Resolved through calculationEX on every access; nothing is cached.
		/// </summary>
		private ICalculation link => calculationEX.GetLinkedItem((IBaseLink)doc, Locator);
		public bool IsCircular { get => ((baseLink)doc).IsCircular; set => ((baseLink)doc).IsCircular = value; }
		public string linkId { get => ((baseLink)doc).linkId; set => ((baseLink)doc).linkId = value; }
		/// <summary>
		/// Unlike the group view-model, grandtotal is writable here.
		/// </summary>
		public decimal grandtotal { get => ((baseLink)doc).grandtotal; set => ((baseLink)doc).grandtotal = value; }
		public decimal multiplier { get => ((baseLink)doc).multiplier; set => ((baseLink)doc).multiplier = value; }
	}
}
