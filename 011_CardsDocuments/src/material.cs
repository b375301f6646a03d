/*
 * Models a material line item whose property setters feed edits into pricing and validation. Edits
 * to cost designation, cost per and total cost go to a CostChanger built around the item. Edits to
 * quantity, length, weight and square feet release a manual subtotal or recompute cost. Size, type
 * and grade edits flag NeedsValidation. These reactions are skipped while IsDeserializing or
 * IsMapping is set, and several also stop while CalcCost is true. SetCostDesig, SetGrade, SetSize
 * and the field-copying Create overloads write backing fields directly to avoid reactions, while
 * the IMaterial and IUsedStock factories assign through properties and so trigger them.
 */
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Text.Json.Serialization;
using Cards.Documents.Tools;
using CommunityToolkit.Mvvm.ComponentModel;
using NCalc;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents {
	public class material : TDocument, IMaterial, IManualSubtotal {
		protected costdesig _costdesig;
		private decimal _costper;
		private string? _grade;
		private decimal _totalcost;
		private bool _manualSubtotal = false;
		private bool? _isCut;
		private int _length;
		private bool _manualWeight;
		private string? _size;
		private int _quan;
		private decimal? _squarefeet;
		private string? _typeStr;
		private decimal _weightPer = 0M;
		private decimal _weight;
		private string? _msizeId;
		private string? _mtypeId;
		/// <summary>
		/// Built in the constructor from this item; the costdesig, costper and totalcost setters
		/// and several edit handlers notify it.
		/// </summary>
		private CostChanger cc;

		public material() {
			cc = new(this);
		}

		private Nestable _nestable = Nestable.ONE_DIMENSION;

		[JsonIgnore]
		public BusyTasks Processing { get; } = new();

		public const string DoubleSpace = "  ";
		public const string SingleSpace = " ";
		public const string Star = "*";
		public const string x = "x";

		public costdesig costdesig {
			get => _costdesig;
			set => Set(ref _costdesig, value, CostDesigChanged);
		}

		private bool _isAncillary;

		public bool IsAncillary {
			get => _isAncillary;
			set => Set(ref _isAncillary, value);
		}

		private void CostDesigChanged(string arg1, object? arg2) {
			cc.CostDesigChanged();
		}

		public decimal costper {
			get => _costper;
			set => Set(ref _costper, value, CostPerChanged);
		}

		private void CostPerChanged(string arg1, object? arg2) {
			cc.CostPerChanged();
		}

		public decimal totalcost {
			get => _totalcost;
			// The value passes through RoundTo(2) before it is stored, and TotalCostChanged then
			// notifies the cost changer.
			set => Set(ref _totalcost, value.RoundTo(2), TotalCostChanged);
		}

		public Nestable Nestable {
			get => _nestable;
			set => Set(ref _nestable, value, NestableChanged);
		}

		protected virtual void NestableChanged(string arg1, object? arg2) {
		}

		public void SetTotalCost(decimal value) {
			// Passes the property name instead of TotalCostChanged, so the change is raised but
			// the cost changer is not notified.
			Set(ref _totalcost, value.RoundTo(2), nameof(totalcost));
		}

		/// <summary>
		/// Written last when serialized, after every other property.
		/// </summary>
		[JsonPropertyOrder(int.MaxValue)]
		public bool manualSubtotal {
			get => _manualSubtotal;
			set => Set(ref _manualSubtotal, value);
		}

		public void SetCostPer(decimal value) {
			// Like SetTotalCost, this skips CostPerChanged and does not round.
			Set(ref _costper, value, nameof(costper));
		}

		private void TotalCostChanged(string arg1, object? arg2) {
			cc.TotalCostChanged();
		}

		[JsonIgnore]
		public virtual string Description => this.Description();

		public string? msizeId {
			get => _msizeId; set => Set(ref _msizeId, value);
		}

		public string? mtypeId {
			get => _mtypeId; set => Set(ref _mtypeId, value);
		}

		public string? grade {
			get => _grade;
			set => Set(ref _grade, value, GradeChanged);
		}
		protected virtual void GradeChanged(string arg1, object? arg2) {
			// `!IsMapping == true` reads as (!IsMapping) == true, so validation is requested only
			// outside deserialization and mapping.
			if (!IsDeserializing && !IsMapping == true)
				NeedsValidation = true;
		}

		public bool? IsCut {
			get => _isCut;
			set => Set(ref _isCut, value);
		}

		internal bool _calccost;

		protected bool desigchanged;

		protected Action DoDesigChanged;
		private bool _fob;

		public bool fob {
			get => _fob;
			set => Set(ref _fob, value);
		}

		/// <summary>
		/// Virtual so a derived type can report FOB differently; the material copy factory reads
		/// this rather than the fob field.
		/// </summary>
		public virtual bool IsFob => fob;

		public int length {
			get => _length;
			set {
				if (Set(ref _length, value))
					OnlengthChanged();
			}
		}

		public bool manualWeight {
			get => _manualWeight;
			set => Set(ref _manualWeight, value);
		}

		public void SetEditedWeight(decimal value) {
			// For LB and CWT the weight is marked manual and weightPer is zeroed before the new
			// weight is set. Zeroing a non-zero weightPer already runs OnweightChanged once, and
			// assigning weight runs it again.
			switch (costdesig) {
				case costdesig.LB:
				case costdesig.CWT:
					manualWeight = true;
					weightPer = 0M;
					break;
				default:
					break;
			}
			weight = value;
		}

		public virtual int quan {
			get => _quan;
			set => Set(ref _quan, value, QuanChanged);
		}

		private void QuanChanged(string arg1, object? arg2) {
			// The task from OnquanChanged is handed to Processing rather than awaited here.
			Processing.Add(OnquanChanged());
		}

		/// <summary>
		/// Awaits the same reaction that the setter queues, without Processing; the reaction runs
		/// only when Set reports a change, and any exception is caught and discarded.
		/// </summary>
		public async Task SetQuan(int q, ILocator loc) {
			try {
				if (Set(ref _quan, q)) {
					await OnquanChanged();
				}
			}
			catch (Exception ex) {
				_ = ex.ToString();
			}
		}

		public string? size {
			get => _size;
			set {
				if (Set(ref _size, value))
					OnsizeChanged();
			}
		}

		[JsonIgnore]
		public string SizeSummary => $"{type} {size} {grade?.LettersOrDigits()}";
		[JsonIgnore]
		public string key => msizeId.IsEmpty() ? SizeSummary : msizeId + ' ' + grade?.LettersOrDigits();

		public void SetSize(string sizeAlias) {
			Set(ref _size, sizeAlias, nameof(size));
		}

		public void SetType(string typeAlias) {
			Set(ref _typeStr, typeAlias, nameof(type));
		}

		public decimal? squarefeet {
			get => _squarefeet;
			set => Set(ref _squarefeet, value, SquareFeetChanged);
		}

		private void SquareFeetChanged(string arg1, object? arg2) {
			OnsquarefeetChanged();
		}

		protected virtual void OnsquarefeetChanged() {
			// CalcCost also blocks this, so a cost calculation that sets square feet keeps any
			// manual subtotal.
			if (IsDeserializing == true || IsMapping == true || CalcCost == true)
				return;

			cc.ReleaseManualSubtotal();
		}

		public string? type {
			get => _typeStr;
			set {
				if (Set(ref _typeStr, value))
					OntypeChanged();
			}
		}

		public decimal weight {
			get => _weight;
			set {
				if (Set(ref _weight, value))
					OnweightChanged();
			}
		}

		public decimal weightPer {
			get => _weightPer;
			set {
				if (Set(ref _weightPer, value))
					OnweightPerChanged();
			}
		}

		public void SetCostDesig(costdesig desig) {
			// Writes the field and raises the change itself, skipping CostDesigChanged and so the
			// cost changer.
			_costdesig = desig;
			RaisePropertyChanged(nameof(costdesig));
		}

		[JsonIgnore]
		public bool CalcCost {
			get => _calccost;
			set => _calccost = value;
		}

		public static T Create<T>(material item) where T : material, new() {
			// Copies backing fields, so the new item fires no change handlers, last-size lookups
			// or validation flags; it gets a fresh id and a total rounded to two places.
			T obj = new();
			obj.SetNewId();
			obj._quan = item._quan;
			obj._typeStr = item._typeStr;
			obj._manualWeight = item._manualWeight;
			obj._size = item._size;
			obj._grade = item._grade;
			obj._length = item._length;
			obj._costdesig = item._costdesig;
			obj._costper = item._costper;
			obj._totalcost = item._totalcost.RoundTo(2);
			obj._manualSubtotal = item._manualSubtotal;
			obj._squarefeet = item._squarefeet;
			obj._weight = item._weight;
			obj._mtypeId = item._mtypeId;
			obj._msizeId = item._msizeId;
			obj._fob = item.IsFob;
			return obj;
		}

		public static T Create<T>(partVM item) where T : material, new() {
			// Quantity, size, grade, length and fob come from the part itself; type and pricing
			// come from its def material.
			T obj = new();
			obj.SetNewId();
			obj._quan = item.quan;
			obj._typeStr = item.def._typeStr;
			obj._manualWeight = item.def._manualWeight;
			obj._size = item.size;
			obj._grade = item.grade;
			obj._length = item.length;
			obj._costdesig = item.def.costdesig;
			obj._costper = item.def.costper;
			obj._totalcost = item.def.totalcost.RoundTo(2);
			obj._squarefeet = item.def.squarefeet;
			obj._weight = item.def.weight;
			obj._mtypeId = item.def.mtypeId;
			obj._msizeId = item.def.msizeId;
			obj._fob = item.fob;
			return obj;
		}

		public static T Create<T>(IMaterial item) where T : IMaterial, IDocument, new() {
			// Setters run in the listed order, so each handler on the new item fires unless its
			// own flags suppress it.
			T obj = new();
			obj.SetNewId();
			obj.quan = item.quan;
			obj.type = item.type;
			obj.manualWeight = item.manualWeight;
			obj.size = item.size;
			obj.grade = item.grade;
			obj.length = item.length;
			obj.costdesig = item.costdesig;
			obj.costper = item.costper;
			obj.totalcost = item.totalcost;
			obj.squarefeet = item.squarefeet;
			obj.weight = item.weight;
			obj.mtypeId = item.mtypeId;
			obj.msizeId = item.msizeId;
			return obj;
		}

		public static T CreateStock<T>(IUsedStock item) where T : IUsedStock, IDocument, new() {
			T obj = new();
			obj.SetNewId();
			obj.quan = item.quan;
			obj.type = item.type;
			obj.manualWeight = item.manualWeight;
			obj.size = item.size;
			obj.grade = item.grade;
			obj.length = item.length;
			obj.costdesig = item.costdesig;
			obj.costper = item.costper;
			obj.totalcost = item.totalcost;
			obj.squarefeet = item.squarefeet;
			obj.weight = item.weight;
			obj.mtypeId = item.mtypeId;
			obj.msizeId = item.msizeId;
			return obj;
		}

		public static T Create<T>(dynamic item) where T : material, new() {
			// Members of item are bound at run time, so a missing member or an unconvertible value
			// throws only when this runs; totalcost is not rounded here.
			T obj = new();
			obj.SetNewId();
			obj._quan = item.quan;
			obj._typeStr = item.type;
			obj._manualWeight = item.manualWeight;
			obj._size = item.size;
			obj._grade = item.grade;
			obj._length = item.length;
			obj._costdesig = item.costdesig;
			obj._costper = item.costper;
			obj._totalcost = item.totalcost;
			obj._squarefeet = item.squarefeet;
			obj._weight = item.weight;
			obj._mtypeId = item.mtypeId;
			obj._msizeId = item.msizeId;
			return obj;
		}

		public void Reprice(decimal per, costdesig desig) {
			// The designation is set before the price, so the cost changer already has the new
			// designation when it handles the price change.
			costdesig = desig;
			costper = per;
		}

		public void RemoveGradeError() {
			ClearError(nameof(grade));
		}

		public void RemoveSizeError() {
			ClearError(nameof(size));
		}

		public void SetGrade(string? grade) {
			// Skips GradeChanged, so NeedsValidation is not set.
			_grade = grade;
			RaisePropertyChanged(nameof(grade));
		}

		public void SetLength(int length) {
			// Skips OnlengthChanged, so there is no sentinel handling, no StoreLastLength call and
			// no lengthChanged hook, but the manual subtotal is still released.
			_length = length;
			if (IsDeserializing == false && IsMapping == false)
				cc.ReleaseManualSubtotal();
			RaisePropertyChanged(nameof(this.length));
		}

		internal virtual void ChangeQuan(double multiplier) {
			// The int cast truncates toward zero: a multiplier of 1.5 on a quantity of 3 gives
			// 4.5, and 4 is stored. The setter is bypassed, so the cost changer is not notified.
			_quan = (int)(multiplier * _quan);
			RaisePropertyChanged(nameof(quan));
		}

		protected virtual void lengthChanged() {
		}

		protected virtual void quanChanged() {
			if (CalcCost) return;
			cc.QuantityChanged();
		}

		protected virtual void Recalc() {
		}

		protected virtual void weightChanged() {
		}

		protected virtual void OnlengthChanged() {
			if (IsDeserializing || IsMapping) return;
			// int.MaxValue and int.MinValue ask for the last stored length. The setter is
			// re-entered with the GetLastLength() value, and that second pass releases the
			// subtotal and stores the length.
			if (_length == int.MaxValue) {
				length = this.GetLastLength(); return;
			}
			if (_length == int.MinValue) {
				length = this.GetLastLength(); return;
			}
			cc.ReleaseManualSubtotal();
			this.StoreLastLength();
			lengthChanged();
		}

		/// <summary>
		/// Awaits nothing, so it runs synchronously and returns an already completed task.
		/// </summary>
		private async Task OnquanChanged() {
			if (IsDeserializing == false && IsMapping == false) {
				quanChanged();
			}
		}

		[JsonIgnore]
		public bool NeedsValidation {
			get => needsValidation;
			set => Set(ref needsValidation, value);
		}

		private bool needsValidation;
		private bool needsCalculation;

		private bool _isFieldLabor;

		public bool IsFieldLabor {
			get => _isFieldLabor;
			set => _isFieldLabor = value;
		}

		private bool _isShopLabor;

		public bool IsShopLabor {
			get => _isShopLabor;
			set => _isShopLabor = value;
		}

		private decimal _fieldHours;

		public decimal fieldhours {
			get => _fieldHours;
			set => _fieldHours = value;
		}

		private decimal _hours;

		public decimal hours {
			get => _hours;
			set => _hours = value;
		}

		private bool _needsCalculating;
		private const string _gradeError = "grade is invalid";
		private const string _sizeError = "size is invalid";
		private const string _typeError = "type is invalid";

		protected virtual void OnsizeChanged() {
			if (IsDeserializing == false && IsMapping == false) {
				// Assigning the LastSizes result re-enters this handler only if the value differs,
				// because the setter reacts only when Set reports a change.
				size = LastSizes.GetLastSize(type, size);
				NeedsValidation = true;
			}
		}

		protected virtual void OntypeChanged() {
			if (IsDeserializing == false && IsMapping == false) {
				// Same re-entry rule as OnsizeChanged, using the type lookup.
				type = LastSizes.GetLastType(type);
				NeedsValidation = true;
			}
		}

		protected virtual void OnweightChanged() {
			// Nothing is priced while deserializing, mapping or calculating cost, but
			// weightChanged below still runs in every case.
			if (!IsDeserializing && !IsMapping && !CalcCost) {
				switch (costdesig) {
					case costdesig.LB:
					case costdesig.CWT:
						cc.ReleaseManualSubtotal();
						break;
				}
				// The total is recomputed only if manualSubtotal is false after the release step
				// above.
				if (!manualSubtotal)
					((IMaterial)this).CalculateTotalCost();
			}
			weightChanged();
		}

		// A weight-per edit prices like a weight edit: only LB and CWT drop the manual subtotal.
		private void OnweightPerChanged() => OnweightChanged();
	}
}
