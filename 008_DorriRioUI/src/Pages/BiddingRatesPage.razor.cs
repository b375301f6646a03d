/*
 * Code-behind for the bidding rates page. It turns the view model's department groups and their
 * sheets into a two-level tree and passes tree selections back as SelectSheet or SelectDepartment
 * calls. It keeps a tab index matched to the selected rate type. Edits to date, kind and
 * multiplier are written straight onto the selected sheet, and the sheet is then flagged through
 * NotifySheetChanged. The tree is rebuilt after loading and again in OnPreparingRender.
 */
using Microsoft.AspNetCore.Authorization;
using Cards.Documents;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages
{
    /// <summary>
    /// Bidding rate sheets workbench: a labor-type tree, labor classifications
    /// as columns, and the full loaded-rate build-up per sheet.
    /// </summary>
    public partial class BiddingRatesPage : InjectedViewModelComponentBase<BiddingRatesViewModel>
    {
        /// <summary>
        /// Starts empty so the markup can render before the awaited load completes.
        /// </summary>
        private IReadOnlyCollection<TreeItemData<BiddingRateTreeValue>> TreeItems { get; set; } =
            Array.Empty<TreeItemData<BiddingRateTreeValue>>();

        protected override async Task OnInitializedAsync()
        {
            // Loading must finish before RebuildTree, because the tree is built from VM.Tree.
            await VM.LoadAsync();
            RebuildTree();
        }

        protected override void OnParametersSet()
        {
            SyncRateTab();
        }

        protected override void OnPreparingRender()
        {
            // Rebuilt from VM.Tree here so that reloaded or added sheets appear without a separate
            // refresh step.
            RebuildTree();
            SyncRateTab();
        }

        /// <summary>Keeps the rate-type tab strip aligned with the selection
        /// when the page restores a saved (or company-switched) rate type.</summary>
        private void SyncRateTab()
        {
            // IndexOf gives -1 when the selected type is not in RateTypes, and the tab is then
            // left as it was.
            int index = VM.RateTypes.ToList().IndexOf(VM.SelectedRateType);
            if (index >= 0) _rateTab = index;
        }

        private void RebuildTree()
        {
            // Department nodes hold a null sheet, which is how the other methods tell the two
            // levels apart. For example, sheet "Base" in "Electrical" gets the key
            // "sheet:Base:Electrical".
            TreeItems = VM.Tree.Select(g => new TreeItemData<BiddingRateTreeValue>
            {
                Text = g.Department,
                Value = new BiddingRateTreeValue("dept:" + g.Department, g.Department, null),
                Expanded = true,
                Expandable = true,
                Children = g.Sheets.Select(s => new TreeItemData<BiddingRateTreeValue>
                {
                    Text = s.Name,
                    Value = new BiddingRateTreeValue(
                        "sheet:" + s.Name + ":" + s.Department, s.Department, s),
                    Expanded = true,
                    Expandable = false
                }).ToList()
            }).ToList();
        }

        /// <summary>
        /// Uses the same key format as RebuildTree. A selected sheet takes precedence over a
        /// selected department.
        /// </summary>
        private BiddingRateTreeValue? SelectedTreeValue
        {
            get
            {
                var sheet = VM.SelectedSheet;
                if (sheet != null)
                    return new BiddingRateTreeValue("sheet:" + sheet.Name + ":" + sheet.Department, sheet.Department, sheet);
                if (!string.IsNullOrEmpty(VM.SelectedDepartment))
                    return new BiddingRateTreeValue("dept:" + VM.SelectedDepartment, VM.SelectedDepartment, null);
                return null;
            }
        }

        private bool IsItemSelected(ITreeItemData<BiddingRateTreeValue> context)
        {
            var v = context.Value;
            if (v == null) return false;
            // Sheet nodes match by reference, so a sheet object replaced by a reload is not
            // highlighted until the tree is rebuilt.
            if (v.Sheet != null) return ReferenceEquals(v.Sheet, VM.SelectedSheet);
            // A department node is highlighted only when no sheet is selected, and its name is
            // compared case-insensitively.
            return v.Sheet == null &&
                   string.Equals(v.Department, VM.SelectedDepartment, StringComparison.OrdinalIgnoreCase) &&
                   VM.SelectedSheet == null;
        }

        private void OnSelectedValueChanged(BiddingRateTreeValue value)
        {
            // A null value is ignored, so a tree deselect does not clear the view model's
            // selection.
            if (value == null) return;
            if (value.Sheet != null)
                VM.SelectSheet(value.Sheet);
            else if (value.Department != null)
                VM.SelectDepartment(value.Department);
        }

        private Task Save() => VM.SaveAsync();
        private Task Refresh() => VM.LoadAsync();

        /// <summary>Marks the selected sheet dirty after any edit.</summary>
        private void OnInput() => VM.NotifySheetChanged();

        private DateTime? EffectiveDate => VM.SelectedSheet?.EffectiveDate;

        private void OnEffectiveDateChanged(DateTime? date)
        {
            var sheet = VM.SelectedSheet;
            // A cleared (null) date leaves the stored date unchanged, but the sheet is still
            // flagged as changed.
            if (sheet != null && date.HasValue) sheet.EffectiveDate = date.Value;
            OnInput();
        }

        private void OnKindChanged(LaborRateKind kind)
        {
            var sheet = VM.SelectedSheet;
            if (sheet == null) return;
            sheet.Kind = kind;
            // shops have no Night rate — fall back to Straight if it was selected
            if (!sheet.SupportsNight && VM.SelectedRateType == LaborRateType.Night)
                VM.SelectRateType(LaborRateType.Regular);
            OnInput();
        }

        private void OnMultiplierChanged(decimal value)
        {
            var sheet = VM.SelectedSheet;
            // The multiplier is stored only for the currently selected rate type.
            if (sheet != null) sheet.SetMultiplier(VM.SelectedRateType, value);
            OnInput();
        }

        /// <summary>
        /// Two columns plus one per classification: 5 classifications give 7, and no worksheet
        /// gives 2.
        /// </summary>
        private int ColSpan => 2 + (VM.Worksheet?.Classifications.Count ?? 0);

        private int _rateTab;

        private void OnRateTabChanged(int index)
        {
            _rateTab = index;
            var types = VM.RateTypes;
            // An out-of-range index updates only _rateTab and leaves the view model's rate type as
            // it was.
            if (index >= 0 && index < types.Count) VM.SelectRateType(types[index]);
        }
    }
}
