/*
 * Extends the material view model for part definitions. It adds mark, notes, total quantity,
 * takeoff status and hierarchy fields, each forwarded to the wrapped partdef.
 */
using Calteto.Repository;
using System.Text.Json.Serialization;

namespace Cards.Documents
{
	public class partdefVM : materialVM<partdef>, IPartDefVM
	{
		public partdefVM(partdef doc, ILocator loc) : base(doc, loc)
		{
		}

		public string mark
		{
			get { return doc.mark; }
			set { doc.mark = value; }
		}

		public string notes
		{
			get { return doc.notes; }
			set { doc.notes = value; }
		}

		/// <summary>
		/// Can be set directly. RecalculateTotalQuantity asks the document to recompute it instead.
		/// </summary>
		public int totalquan
		{
			get { return doc.totalquan; }
			set { doc.totalquan = value; }
		}

		public TakeoffStatus? takeoffStatus
		{
			get { return doc.takeoffStatus; }
			set { doc.takeoffStatus = value; }
		}

		public HistoryCollection<TakeoffStatus> takeoffStatusHistory
		{
			get { return doc.takeoffStatusHistory; }
		}

		public string SortMark
		{
			get { return doc.SortMark; }
		}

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

		public string PathName
		{
			get { return doc.PathName; }
		}

		public string HierarchyId
		{
			get => doc.HierarchyId;
			set => doc.HierarchyId = value;
		}

		public string jobId
		{
			get { return doc.jobId; }
			set { doc.jobId = value; }
		}

		/// <summary>
		/// Hands the caller's locator to the document, which does the recount.
		/// </summary>
		public void RecalculateTotalQuantity(ILocator loc) => doc.RecalculateTotalQuantity(loc);
	}
}
