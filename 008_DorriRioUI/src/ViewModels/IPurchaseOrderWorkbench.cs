/*
 * Declares the purchase-order surface that a view binds to. It holds state flags, an order list
 * driven by CurrentFilter, and the current order with its items, prospect and contact. It also has
 * commands to add, delete, copy, paste, move or split items, and to save, print, preview, design,
 * email or export to PDF. Save, Print, Preview, Design, SaveToPdf, OpenByNumberAsync,
 * DefaultShipTo and Recalc return Task; the others are synchronous.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cards.Documents;
using Cards.Services;

namespace Dorririo.UI.ViewModels;

public interface IPurchaseOrderWorkbench
{
	bool DesktopCommands { get; }
	bool IsBusy { get; }
	bool NewPOEnabled { get; }
	bool IsReadOnly { get; }
	bool IsEditable { get; }
	string FilterWatermark { get; }
	string CurrentFilter { get; set; }
	bool PoNotFound { get; }
	purchaseorder CurrentOrder { get; set; }
	IEnumerable<purchaseorder> Orders { get; }
	IEnumerable<poitem> CurrentOrderItems { get; }
	business CurrentProspect { get; set; }
	contact CurrentContact { get; set; }
	IEnumerable<contact> Contacts { get; }
	IEnumerable<business> Prospects { get; }
	IMTypeMSizeCache SizeCache { get; }
	object SelectedItem { get; set; }

	void ShowMore();
	Task OpenByNumberAsync(string number);
	void ClearOrderList();
	void NewPo();
	Task Save();
	Task Print();
	Task Preview();
	Task Design();
	Task SaveToPdf();
	void Email();
	Task DefaultShipTo();
	/// <summary>
	/// When no argument is given, item is null.
	/// </summary>
	Task Recalc(object item = null);
	void CalcTaxRate();
	void UpdateDates();
	void EditProspect();
	void AddPoItem();
	void DeletePoItems(IEnumerable<poitem> items);
	void CopyPoItems(IEnumerable<poitem> items);
	void PastePoItems();
	void MovePartPrevious(poitem item);
	void MovePartNext(poitem item);
	void CopyLineInfo();
	void SplitCurrentItem();
}
