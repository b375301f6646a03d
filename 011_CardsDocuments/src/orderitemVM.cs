/*
 * View-model for an order item, declared outside any namespace, that layers order-specific
 * properties over materialVM. Each getter and setter casts the wrapped doc to orderitem and reads
 * or writes that field directly, with no recalculation or other side effect in this class.
 */
using System;
using Cards.Documents;
using Calteto.Repository;

public class orderitemVM<T> : materialVM<T>, IOrderItemVM
	where T : orderitem
{
	public orderitemVM(T doc, ILocator loc) : base(doc, loc)
	{
	}

	public orderitemVM(ILocator loc) : base(loc)
	{
	}
	public bool AllReceived { get => ((orderitem)doc).AllReceived; set => ((orderitem)doc).AllReceived = value; }
	public string description { get => ((orderitem)doc).description; set => ((orderitem)doc).description = value; }

	/// <summary>
	/// This read-only Description comes through a material cast and is separate from the writable
	/// lowercase description above.
	/// </summary>
	public string Description => ((material)doc).Description;

	public string job { get => ((orderitem)doc).job; set => ((orderitem)doc).job = value; }
	public string linkId { get => ((orderitem)doc).linkId; set => ((orderitem)doc).linkId = value; }
	public string mark { get => ((orderitem)doc).mark; set => ((orderitem)doc).mark = value; }
	public long number { get => ((orderitem)doc).number; set => ((orderitem)doc).number = value; }
	public DateTime orderedOn { get => ((orderitem)doc).orderedOn; set => ((orderitem)doc).orderedOn = value; }
	/// <summary>
	/// Getter only: the receipts collection can be changed in place but not replaced through this
	/// view-model.
	/// </summary>
	public ObservableDocumentCollection<materialReceipt> Receipts => ((orderitem)doc).Receipts;
	/// <summary>
	/// Nullable, unlike orderedOn, so an item without a received date reads as null.
	/// </summary>
	public DateTime? receivedOn { get => ((orderitem)doc).receivedOn; set => ((orderitem)doc).receivedOn = value; }
	public bool taxable { get => ((orderitem)doc).taxable; set => ((orderitem)doc).taxable = value; }
	public double sortNumber { get => ((orderitem)doc).sortNumber; set => ((orderitem)doc).sortNumber = value; }
	public string notes { get => ((orderitem)doc).notes; set => ((orderitem)doc).notes = value; }
}
