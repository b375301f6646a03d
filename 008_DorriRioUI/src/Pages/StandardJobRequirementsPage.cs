/*
 * Blazor page that lists, edits, reorders and saves standard job requirements in an editable grid
 * backed by an injected view model. On first initialization it attaches a commit hook and an
 * optional session to the view model and then loads the data; on every later parameter update it
 * attaches them again. Toolbar buttons forward to view-model commands. Grid editors write straight
 * into the row objects and then call NotifyEdited. One shared open-edits tracker is cascaded to
 * the grid and committed both before Save and through the hook the view model holds, which Dispose
 * removes.
 */
using System;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.Components.Grid;
using Dorririo.UI.ViewModels;
using Calteto.Tools;
using EnumEX = Calteto.Tools.EnumEX;

namespace Dorririo.UI.Pages
{
    [Authorize]
    [Route("/tools/standard-job-requirements")]
    public class StandardJobRequirementsPage : InjectedViewModelComponentBase<StandardJobRequirementsViewModel>
    {
        /// <summary>
        /// One tracker for the page's lifetime; it is cascaded to the grid as a fixed value, and
        /// both Save and CommitOpenCellAsync commit through this same instance.
        /// </summary>
        private readonly SylanexOpenEdits _openEdits = new();

        /// <summary>
        /// Optional; when present, AttachSession hands it the view model, and when absent nothing
        /// else changes.
        /// </summary>
        [Parameter] public IStandardJobRequirementsSession? Session { get; set; }

        protected override void OnParametersSet()
        {
            base.OnParametersSet();
            // Runs on every parameter update, so AttachEditCommit and Session.Attach may be called
            // many times on the same view model.
            AttachSession();
        }

        protected override async Task OnInitializedAsync()
        {
            AttachSession();
            // Attaching comes before loading, so the hook and session are already in place while
            // the view model loads.
            await VM.LoadAsync();
        }

        /// <summary>
        /// Parameters can arrive after first render, while OnInitializedAsync runs only once, so the
        /// edit-commit hook and the session are attached from both. Without a session only the
        /// edit-commit hook is attached.
        /// </summary>
        private void AttachSession()
        {
            // Until the view model is present, neither the hook nor the session is attached.
            if (VM == null)
            {
                return;
            }

            VM.AttachEditCommit(CommitOpenCellAsync);
            Session?.Attach(VM);
        }

        /// <summary>
        /// Commits the open cell edits on the renderer's thread; once disposed there is nothing to commit.
        /// </summary>
        private async Task<FocusedCommitOutcome> CommitOpenCellAsync()
        {
            // Committed is the default, so after disposal a caller proceeds as if no edit were
            // open.
            var outcome = FocusedCommitOutcome.Committed;

            if (!IsDisposed)
            {
                // InvokeAsync runs the commit on the renderer's dispatcher; awaiting it ensures
                // outcome holds the tracker's result before it is returned.
                await InvokeAsync(async () => outcome = await _openEdits.CommitAsync());
            }

            return outcome;
        }

        public override void Dispose()
        {
            // Clearing the hook before base disposal stops the view model from calling back into
            // this component; the null-conditional covers a view model that was never set.
            VM?.AttachEditCommit(null);
            base.Dispose();
        }

        private async Task Save()
        {
            // Open edits are committed first; a failed commit cancels the save.
            if (await _openEdits.CommitAsync() == FocusedCommitOutcome.Failed)
            {
                return;
            }

            // Reached for Committed and for any other outcome except Failed.
            await VM.SaveAsync();
        }

        private void AddRequirement()
        {
            VM.AddRequirement();
        }

        private void RemoveRequirement()
        {
            VM.RemoveRequirement();
        }

        private void MoveUp()
        {
            VM.MoveUp();
        }

        private void MoveDown()
        {
            VM.MoveDown();
        }

        private void Select(StandardJobRequirement item)
        {
            // Called from the grid's CurrentItemChanged, so a row click becomes the view model's
            // selection and drives the Can* flags and row highlighting.
            VM.SelectedRequirement = item;
        }

        private void Edited()
        {
            // Each cell editor calls this right after writing its new value into the row.
            VM.NotifyEdited();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Standard Job Requirements")));
            builder.CloseComponent();

            builder.OpenComponent<CascadingValue<StandardJobRequirementsViewModel>>(2);
            builder.AddComponentParameter(3, "Value", VM);
            // IsFixed means descendants get the view model once and are not re-notified; this
            // holds only because the same VM reference is passed on every render.
            builder.AddComponentParameter(4, "IsFixed", true);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)BuildPage);
            builder.CloseComponent();
        }

        private void BuildPage(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "sjr-page");
            builder.AddMarkupContent(2, "<div class=\"sjr-title\">Standard Job Requirements</div>");
            builder.AddMarkupContent(3, "<div class=\"sjr-subtitle\">Requirements PELSALOR uses on every job. Add a requirement to a job only when it is not already in this list. Save to keep changes.</div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "sjr-toolbar");
            builder.AddAttribute(6, "role", "toolbar");
            builder.AddAttribute(7, "aria-label", "Standard job requirement actions");
            // Each button's enabled state comes from a view-model flag, and each button gets its
            // own outer sequence number (8 to 12) because AddToolButton wraps its markup in a
            // region.
            AddToolButton(builder, 8, "po-tool po-tool-primary", "Save", VM.CanSave,
                EventCallback.Factory.Create<MouseEventArgs>(this, Save), WpfMenuIconKind.Save);
            AddToolButton(builder, 9, "po-tool po-tool-primary", "Add requirement", VM.CanAdd,
                EventCallback.Factory.Create<MouseEventArgs>(this, AddRequirement), WpfMenuIconKind.New);
            AddToolButton(builder, 10, "po-tool", "Move Up", VM.CanMoveUp,
                EventCallback.Factory.Create<MouseEventArgs>(this, MoveUp), WpfMenuIconKind.Up);
            AddToolButton(builder, 11, "po-tool", "Move Down", VM.CanMoveDown,
                EventCallback.Factory.Create<MouseEventArgs>(this, MoveDown), WpfMenuIconKind.Down);
            AddToolButton(builder, 12, "po-tool", "Delete selected", VM.CanRemove,
                EventCallback.Factory.Create<MouseEventArgs>(this, RemoveRequirement), WpfMenuIconKind.Trash);
            // The spinner sits inside the toolbar and is rendered only while the view model
            // reports busy.
            if (VM.IsBusy)
            {
                builder.OpenComponent<MudProgressCircular>(13);
                builder.AddComponentParameter(14, "Indeterminate", true);
                builder.AddComponentParameter(15, "Size", Size.Small);
                builder.AddComponentParameter(16, "Class", "sjr-busy");
                builder.AddAttribute(17, "aria-label", "Loading");
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Read once into a local so the check and the rendered text use the same value.
            var saveError = VM.SaveError;
            if (!string.IsNullOrEmpty(saveError))
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "sjr-error");
                builder.AddAttribute(20, "role", "alert");
                builder.AddContent(21, saveError);
                builder.CloseElement();
            }

            // Suppressed while busy so the empty message does not flash during a load.
            if (VM.IsEmpty && !VM.IsBusy)
            {
                builder.AddMarkupContent(22, "<div class=\"sjr-empty\">No standard requirements yet. Use Add to create the first one, then Save.</div>");
            }

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "sjr-grid");
            // Cells inside the grid receive the page's tracker through this cascade; because it is
            // fixed, the reference must not be replaced.
            builder.OpenComponent<CascadingValue<SylanexOpenEdits>>(25);
            builder.AddComponentParameter(26, "Value", _openEdits);
            builder.AddComponentParameter(27, "IsFixed", true);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)BuildGrid);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        private static void AddToolButton(RenderTreeBuilder builder, int sequence, string cssClass, string title, bool enabled, EventCallback<MouseEventArgs> onClick, WpfMenuIconKind icon)
        {
            // The region gives the inner sequence numbers 0 to 8 their own scope, so this helper
            // can be called repeatedly with the same inner numbers without diff collisions.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "title", title);
            builder.AddAttribute(4, "aria-label", title);
            // Blazor omits a boolean attribute whose value is false, so enabled buttons render
            // without a disabled attribute.
            builder.AddAttribute(5, "disabled", !enabled);
            builder.AddAttribute(6, "onclick", onClick);
            builder.OpenComponent<WpfMenuIcon>(7);
            builder.AddComponentParameter(8, "Kind", icon);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildGrid(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SylanexDataGrid<StandardJobRequirement>>(0);
            builder.AddComponentParameter(1, "Items", VM.Requirements);
            // Editing is switched off while the view model is busy, even if CanEdit is true.
            builder.AddComponentParameter(2, "CanEdit", VM.CanEdit && !VM.IsBusy);
            builder.AddComponentParameter(3, "CurrentItem", VM.SelectedRequirement);
            builder.AddComponentParameter(4, "CurrentItemChanged", EventCallback.Factory.Create<StandardJobRequirement>(this, Select));
            // The row-class function captures the selection current at this render; a new one is
            // built on each render, so highlighting follows selection changes.
            builder.AddComponentParameter(5, "RowClassFunc", MudDataGridSelection.SingleRowClassFunc<StandardJobRequirement>(VM.SelectedRequirement));
            builder.AddComponentParameter(6, "Height", "100%");
            builder.AddAttribute(7, "Columns", (RenderFragment)BuildColumns);
            builder.CloseComponent();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            // Each column supplies a sort key, a display string and an editor; the editor's 2 here
            // is the number of text lines passed to SylanexTextCell.
            AddColumn(builder, 0, "Description", r => r.Description,
                FieldCell("Description", r => r.Description,
                    r => TextEditor(r, x => x.Description, (x, v) => x.Description = v, 2, "Description")),
                cssClass: "sylanex-col-wrap");

            // Sorting uses the display text, so enum columns sort alphabetically by label rather
            // than by underlying value.
            AddColumn(builder, 1, "Type", r => EnumEX.Display(r.RequirementType),
                FieldCell("RequirementType", r => EnumEX.Display(r.RequirementType),
                    r => SelectEditor(r, x => x.RequirementType, (x, v) => x.RequirementType = v, "Type")));

            // Sorting uses the raw nullable DateTime, while display uses the short-date pattern; a
            // missing date gives null, so the cell shows nothing.
            AddColumn(builder, 2, "Date", r => r.Date,
                FieldCell("Date", r => r.Date?.ToString("d"), DateEditor),
                cssClass: "sylanex-col-date");

            AddColumn(builder, 3, "Status", r => EnumEX.Display(r.Status),
                FieldCell("Status", r => EnumEX.Display(r.Status),
                    r => SelectEditor(r, x => x.Status, (x, v) => x.Status = v, "Status")));

            // Active bypasses FieldCell: the checkbox is both its display and its editor.
            AddColumn(builder, 4, "Active", r => r.IsActive, ActiveCell());

            // Display uses the culture's currency format; for example, 1234.5 under en-US shows as
            // $1,234.50. The editor uses C2, so both show two decimals there.
            AddColumn(builder, 5, "Amount / Limit", r => r.Amount,
                FieldCell("Amount", r => r.Amount?.ToString("C"), AmountEditor),
                cellStyle: "text-align: right;");

            AddColumn(builder, 6, "Notes", r => r.Notes,
                FieldCell("Notes", r => r.Notes,
                    r => TextEditor(r, x => x.Notes, (x, v) => x.Notes = v, 3, "Notes")),
                cssClass: "sylanex-col-wrap");
        }

        private static void AddColumn(
            RenderTreeBuilder builder,
            int sequence,
            string title,
            Func<StandardJobRequirement, object?> sortBy,
            RenderFragment<CellContext<StandardJobRequirement>> cellTemplate,
            string? cssClass = null,
            string? cellStyle = null)
        {
            // A region again isolates the fixed inner sequence numbers, so all seven columns can
            // share this helper.
            builder.OpenRegion(sequence);
            builder.OpenComponent<TemplateColumn<StandardJobRequirement>>(0);
            builder.AddComponentParameter(1, "Title", title);
            builder.AddComponentParameter(2, "SortBy", sortBy);
            builder.AddComponentParameter(3, "Filterable", false);
            // The same class goes on cell and header so a width or wrap rule applies to the whole
            // column.
            if (cssClass != null)
            {
                builder.AddComponentParameter(4, "CellClass", cssClass);
                builder.AddComponentParameter(5, "HeaderClass", cssClass);
            }
            if (cellStyle != null)
            {
                // cellStyle is applied only to cells, so the Amount header keeps its default
                // alignment.
                builder.AddComponentParameter(6, "CellStyle", cellStyle);
            }
            builder.AddComponentParameter(7, "CellTemplate", cellTemplate);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns a per-row template that wraps the display text and that row's editor fragment in
        /// a SylanexGridCell, keyed by the field name; the editor fragment is built for every row
        /// at render time.
        /// </summary>
        private static RenderFragment<CellContext<StandardJobRequirement>> FieldCell(
            string field,
            Func<StandardJobRequirement, string?> display,
            Func<StandardJobRequirement, RenderFragment> editor) => context => builder =>
        {
            builder.OpenComponent<SylanexGridCell<StandardJobRequirement>>(0);
            builder.AddComponentParameter(1, "Item", context.Item);
            builder.AddComponentParameter(2, "Field", field);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, display(context.Item))));
            builder.AddAttribute(4, "Editor", editor(context.Item));
            builder.CloseComponent();
        };

        private RenderFragment TextEditor(
            StandardJobRequirement item,
            Func<StandardJobRequirement, string?> read,
            Action<StandardJobRequirement, string> write,
            int lines,
            string label) => builder =>
        {
            builder.OpenComponent<SylanexTextCell>(0);
            builder.AddComponentParameter(1, "Value", read(item));
            // A null value from the text cell is stored as an empty string, so these string fields
            // are written as non-null after an edit.
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { write(item, v ?? string.Empty); Edited(); }));
            builder.AddComponentParameter(3, "Lines", lines);
            builder.AddComponentParameter(4, "Sizing", InputSizing.Fixed);
            builder.AddComponentParameter(5, "Label", label);
            builder.CloseComponent();
        };

        /// <summary>
        /// The enum constraint lets one method serve both RequirementType and Status; options come
        /// from Enum.GetValues, so every defined member appears, labelled through EnumEX.Display.
        /// </summary>
        private RenderFragment SelectEditor<TEnum>(
            StandardJobRequirement item,
            Func<StandardJobRequirement, TEnum> read,
            Action<StandardJobRequirement, TEnum> write,
            string label) where TEnum : struct, Enum => builder =>
        {
            builder.OpenComponent<SylanexSelectCell<TEnum>>(0);
            builder.AddComponentParameter(1, "Value", read(item));
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<TEnum>(this, v => { write(item, v); Edited(); }));
            builder.AddComponentParameter(3, "Label", label);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(options =>
            {
                foreach (var option in Enum.GetValues<TEnum>())
                {
                    options.OpenComponent<MudSelectItem<TEnum>>(0);
                    options.AddComponentParameter(1, "Value", option);
                    options.AddAttribute(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, EnumEX.Display(option))));
                    options.CloseComponent();
                }
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The closure captures the row object itself, so the change lands on that item even if the
        /// grid re-sorts; clearing the editor stores null.
        /// </summary>
        private RenderFragment DateEditor(StandardJobRequirement item) => builder =>
        {
            builder.OpenComponent<SylanexDateCell>(0);
            builder.AddComponentParameter(1, "Value", item.Date);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, v => { item.Date = v; Edited(); }));
            builder.AddComponentParameter(3, "Label", "Date");
            builder.CloseComponent();
        };

        /// <summary>
        /// A null from the number cell clears the amount, and the change lands on the captured row
        /// before NotifyEdited runs.
        /// </summary>
        private RenderFragment AmountEditor(StandardJobRequirement item) => builder =>
        {
            builder.OpenComponent<SylanexNullableNumberCell>(0);
            builder.AddComponentParameter(1, "Value", item.Amount);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v => { item.Amount = v; Edited(); }));
            builder.AddComponentParameter(3, "Format", "C2");
            builder.AddComponentParameter(4, "Label", "Amount / Limit");
            builder.CloseComponent();
        };

        /// <summary>
        /// The checkbox writes IsActive straight into the row with no separate edit mode, so the
        /// change is not held in the open-edits tracker.
        /// </summary>
        private RenderFragment<CellContext<StandardJobRequirement>> ActiveCell() => context => builder =>
        {
            builder.OpenComponent<SylanexCheckCell>(0);
            builder.AddComponentParameter(1, "Value", context.Item.IsActive);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<bool>(this, v => { context.Item.IsActive = v; Edited(); }));
            builder.AddComponentParameter(3, "Label", "Active");
            builder.CloseComponent();
        };
    }
}
