/*
 * Presents a part document to callers, resolving the part's definition when the view model is
 * built and remembering which definition came before it. Nearly every member forwards to the
 * wrapped part. A few members add logic of their own: RenameMark writes the new mark to the
 * definition and the part together, IsFob is worked out on each read through Locator, and Takeoff
 * is an empty array. The takeoff status is reachable only through an IJobItem reference.
 */
using System;
using Calteto.Repository;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Cards.Documents.Tools;

namespace Cards.Documents
{
	public partial class partVM : DocumentVM<part>, IAssemblyPartVM
	{
		/// <summary>
		/// Holds the definition the document had just before the most recent assignment through
		/// def.
		/// </summary>
		private partdef _oldDef;
        public event Action<part> MarkHasChanged;
        public partVM(part doc, ILocator loc) : base(doc, loc)
		{
            // The assignment goes through the def setter, so _oldDef records whatever definition
            // the document held before this one was conjured. If that was null, _oldDef stays
            // null.
            def = doc.ConjurePartDef(loc);
        }

        /// <summary>
        /// The setter copies the current document def into _oldDef before it overwrites it. The
        /// getter reads the document directly.
        /// </summary>
        public partdef def // client manages this by setting the value and allowing the part to take care of itself
        {
            get { return doc.def; }
            set { _oldDef = doc.def; doc.def = value; }
        }

        public BusyTasks Processing
        {
            get { return doc.Processing; }
        }

        public string assemblyId
		{
			get { return doc.assemblyId; }
			set { doc.assemblyId = value; }
		}

		public int cutQuan
		{
			get { return doc.cutQuan; }
			set { doc.cutQuan = value; }
		}

		public ObservableDocumentCollection<CutStatus> CutStatus
		{
			get { return doc.CutStatus; }
			set { doc.CutStatus = value; }
		}

        public string finish
        {
            get { return doc.finish; }
            set { doc.finish = value; }
        }

        public string heatnumber
        {
            get { return doc.heatnumber; }
            set { doc.heatnumber = value; }
        }

        public string notes
		{
			get { return doc.notes; }
			set { doc.notes = value; }
		}

        public int quanPer
        {
            get { return doc.quanPer; }
            set { doc.quanPer = value; }
        }

        public costdesig costdesig { get => doc.costdesig ; set { doc.costdesig = value; } }

        public decimal costper { get => doc.costper; set { doc.costper = value; } }

        public decimal? squarefeet { get => doc.squarefeet ; set { doc.squarefeet = value; } }

        public Nestable Nestable { get => doc.Nestable ; set { doc.Nestable = value; } }

        public bool IsEditable => doc.IsEditable;

        public bool CalcCost { get => doc.CalcCost ; set { doc.CalcCost = value; } }

        public bool NeedsCalculating => doc.NeedsCalculating;

        public bool HasErrors => doc.HasErrors;

        /// <summary>
        /// Only the history is exposed publicly; the status itself is reached through the explicit
        /// IJobItem member further down.
        /// </summary>
        public HistoryCollection<TakeoffStatus> takeoffStatusHistory => doc.takeoffStatusHistory;

        public string SortMark => doc.SortMark;

        /// <summary>
        /// A part has no takeoff children here, so this is always an empty array and never null.
        /// </summary>
        public partVM[] Takeoff => Array.Empty<partVM>();

        public double sortNumber
		{
			get { return doc.sortNumber; }
			set { doc.sortNumber = value; }
		}

		public string parentId
		{
			get { return doc.parentId; }
			set { doc.parentId = value; }
		}

        public string PathName => doc.PathName;
        public string HierarchyId
		{
			get => doc.HierarchyId;
            set => doc.HierarchyId = value;
		}

		public string defId
		{
			get { return doc.defId; }
			set { doc.defId = value; }
		}

		public bool galvLoose
		{
			get { return doc.galvLoose; }
			set { doc.galvLoose = value; }
		}

		public string mark
		{
			get { return doc.mark; }
			set { doc.mark = value; }
		}

		public bool shipLoose
		{
			get { return doc.shipLoose; }
			set { doc.shipLoose = value; }
		}

		public bool superseded
		{
			get { return doc.superseded; }
			set { doc.superseded = value; }
		}

		/// <summary>
		/// RevisionMark, shipweight and TotalLength are read-only here and come from the document
		/// on each read.
		/// </summary>
		public string revisionMark
		{
			get { return doc.revisionMark; }
		}

		public decimal shipweight
		{
            get { return doc.shipweight; }
        }

        public int TotalLength
        {
            get { return doc.TotalLength; }
        }

        public bool manualWeight
        {
            get { return doc.manualWeight; }
            set { doc.manualWeight = value; }
        }

        public decimal totalcost
        {
            get { return doc.totalcost; }
            set { doc.totalcost = value; }
        }

        public decimal weight
        {
            get { return doc.weight; }
            set { doc.weight = value; }
        }

        public decimal weightPer
        {
            get { return doc.weightPer; }
            set { doc.weightPer = value; }
        }

        public string mtypeId
        {
            get { return doc.mtypeId; }
            set { doc.mtypeId = value; }
        }

        public string msizeId
        {
            get { return doc.msizeId; }
            set { doc.msizeId = value; }
        }

        public bool fob
        {
            get { return doc.fob; }
            set { doc.fob = value; }
        }

        public bool NeedsValidation
        {
            get { return doc.NeedsValidation; }
            set { doc.NeedsValidation = value; }
        }

        public string grade
        {
            get { return doc.grade; }
            set { doc.grade = value; }
        }

        public string size
        {
            get { return doc.size; }
            set { doc.size = value; }
        }

        public string type
        {
            get { return doc.type; }
            set { doc.type = value; }
        }

        public int length
        {
            get { return doc.length; }
            set { doc.length = value; }
        }

        public int quan
        {
            get { return doc.quan; }
            set { doc.quan = value; }
        }

        public string jobId { get => doc.jobId;
            set => doc.jobId = value; }

        /// <summary>
        /// Explicit implementation: this member is visible only through an IJobItem reference, not
        /// on partVM itself.
        /// </summary>
        TakeoffStatus? IJobItem.takeoffStatus { get => doc.takeoffStatus;
            set => doc.takeoffStatus = value; }

        public void ClearError(string property) => doc.ClearError(property);

        public void ClearErrors() => doc.ClearErrors();

        /// <summary>
        /// OnMarkChanged, QuanPerChanged, SetQuan and UpdateWeightSFCost pass on the locator given
        /// by the caller, not this view model's Locator.
        /// </summary>
        public void OnMarkChanged(ILocator loc) => doc.OnMarkChanged(loc);
        
        public void QuanPerChanged(ILocator loc) => doc.QuanPerChanged(loc);

        public void SetCostPer(decimal value) => doc.SetCostPer(value);

        public void SetError(string property, string error) => doc.SetError(property, error);

        public void SetGrade(string grade) => doc.SetGrade(grade);

        public Task SetQuan(int q, ILocator loc) => doc.SetQuan(q, loc);

        public void SetSize(string sizeAlias) => doc.SetSize(sizeAlias);

        public void SetTotalCost(decimal value) => doc.SetTotalCost(value);

        public void SetType(string typeAlias) => doc.SetType(typeAlias);

        public void UpdateWeightSFCost(ILocator loc) => doc.UpdateWeightSFCost(loc);

        /// <summary>
        /// The mark changes only if a definition is present. The definition's mark is set first and
        /// then the part's, so both end with the same value. If def is null, neither mark changes.
        /// </summary>
        public void RenameMark(string newMark)
        {
            if (def is partdef part)
            {
                part.mark = newMark;
                doc.mark = newMark;
            }
        }

        public void SetCostDesig(costdesig desig) => doc.SetCostDesig(desig);

        /// <summary>
        /// Worked out by the document through this view model's Locator on every read.
        /// </summary>
        public bool IsFob => doc.IsFob(Locator);

        public bool IsAncillary { get => doc.IsAncillary ; set { doc.IsAncillary = value; } }

        public bool IsFieldLabor { get => doc.IsFieldLabor ; set { doc.IsFieldLabor = value; } }

        public bool IsShopLabor { get => doc.IsShopLabor ; set { doc.IsShopLabor = value; } }

        public decimal fieldhours { get => doc.fieldhours ; set { doc.fieldhours = value; } }

        public decimal hours { get => doc.hours ; set { doc.hours = value; } }
    }

}
