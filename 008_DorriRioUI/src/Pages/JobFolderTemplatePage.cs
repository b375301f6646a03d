/*
 * Renders an admin editor for a tree of job folders, keeping the editable state in the injected
 * view model (`VM`) and doing only rendering and event wiring here. After `VM.LoadAsync` finishes,
 * `RebuildTree` turns `VM.Folders` into MudBlazor tree items, and it runs again on each
 * render-preparation pass so the tree shows the view model's latest edits. Toolbar buttons, the
 * rename box, selection and drag-and-drop each forward to a single view-model call. The only state
 * kept on the page is the cached `TreeItems` and the node being dragged, which is set on dragstart
 * and consumed on drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cards.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Dorririo.UI.Components;
using Dorririo.UI.ViewModels;

namespace Dorririo.UI.Pages;

/// <summary>
/// Admin page for the folder structure created inside every new job channel.
/// Built on <see cref="MudTreeView{T}"/>: drag a folder onto another to nest it,
/// the selected folder is renamed in the text box beside the tree, and the
/// toolbar adds, removes, and moves folders.
/// Load from template folder reads this year's 000 folder as a starting point.
/// UI logic lives in <see cref="JobFolderTemplateViewModel"/>.
/// </summary>
[Authorize]
[Route("/admin/job-folders")]
public class JobFolderTemplatePage : InjectedViewModelComponentBase<JobFolderTemplateViewModel>
{
    /// <summary>
    /// SVG path markup passed to `MudIconButton`'s `Icon` parameter; the other icon constants below
    /// are used the same way in `RenderToolbar`.
    /// </summary>
    private const string SaveIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 3H5c-1.11 0-2 .9-2 2v14c0 1.1.89 2 2 2h14c1.1 0 2-.9 2-2V7l-4-4zm-5 16c-1.66 0-3-1.34-3-3s1.34-3 3-3 3 1.34 3 3-1.34 3-3 3zm3-10H5V5h10v4z\"/>";

    private const string RefreshIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>";

    private const string AddFolderIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 6h-8l-2-2H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V8c0-1.11-.89-2-2-2zm-1 8h-3v3h-2v-3h-3v-2h3V9h2v3h3v2z\"/>";

    private const string AddSubfolderIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M20 6h-8l-2-2H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2zm0 12H4V8h16v10z\"/>";

    private const string MoveUpIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M4 12l1.41 1.41L11 7.83V20h2V7.83l5.58 5.59L20 12l-8-8-8 8z\"/>";

    private const string MoveDownIcon =
        "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M20 12l-1.41-1.41L13 16.17V4h-2v12.17l-5.58-5.59L4 12l8 8 8-8z\"/>";

    private const string RemoveIcon =
        "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>";

    private const string HelpText =
        "Tree of folders created inside each new job channel. Edit the name to rename a folder. Drag a folder onto another to nest it. Load from template folder reads this year's 000 folder. Save to keep changes. A name can't include a quote, asterisk, colon, angle brackets, question mark, slash, backslash, or bar, and can't start or end with a dot. A leading or trailing space is kept and shown as a warning.";

    /// <summary>
    /// Rebuilt from `VM.Folders` rather than edited in place, so it is a snapshot that must be
    /// regenerated after any change to the view model's folders.
    /// </summary>
    private IReadOnlyCollection<TreeItemData<JobFolderNode>> TreeItems { get; set; } = [];
    /// <summary>
    /// Holds the node whose row fired dragstart until a row receives the drop; null means no drag
    /// from this tree is pending.
    /// </summary>
    private JobFolderNode? _dragNode;

    /// <summary>
    /// The tree is built only after the load is awaited, so the first render after initialisation
    /// sees the loaded folders.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await VM.LoadAsync();
        RebuildTree();
    }

    /// <summary>
    /// Overrides the base class's render-preparation hook so view-model changes made by the
    /// toolbar, drops or renames reach `TreeItems` without each handler rebuilding it.
    /// </summary>
    protected override void OnPreparingRender() => RebuildTree();

    private void RebuildTree() =>
        TreeItems = VM.Folders.Select(ToTreeItem).ToList();

    /// <summary>
    /// Recurses depth-first, so a node with two children yields an item whose `Children` holds two
    /// converted items and whose `Expandable` is true. A leaf, or a node whose `Children` is null,
    /// gets an empty list and `Expandable` false.
    /// </summary>
    private static TreeItemData<JobFolderNode> ToTreeItem(JobFolderNode node)
    {
        // A null child list is treated like an empty one, so leaves need not allocate a list.
        var children = node.Children?.Select(ToTreeItem).ToList() ?? [];
        // A blank or whitespace name is only displayed as "New folder". `Value` still points at
        // the node, so its stored name stays blank until it is renamed.
        return new TreeItemData<JobFolderNode>
        {
            Text = string.IsNullOrWhiteSpace(node.Name) ? "New folder" : node.Name,
            Value = node,
            Expanded = true,
            Expandable = children.Count > 0,
            Children = children
        };
    }

    /// <summary>
    /// Compares with `==`, so the result follows whatever equality `JobFolderNode` defines. An item
    /// with no value is never shown as selected.
    /// </summary>
    private bool IsSelected(ITreeItemData<JobFolderNode> context) =>
        context.Value is not null && context.Value == VM.SelectedFolder;

    private void Select(JobFolderNode node) => VM.Select(node);

    /// <summary>
    /// These wrappers return a completed task only to fit the `Func&lt;Task&gt;` that
    /// `AddIconButton` takes.
    /// </summary>
    private Task AddFolder()
    {
        VM.AddFolder();
        return Task.CompletedTask;
    }

    private Task AddSubfolder()
    {
        VM.AddSubfolder();
        return Task.CompletedTask;
    }

    private Task RemoveFolder()
    {
        VM.RemoveFolder();
        return Task.CompletedTask;
    }

    private Task MoveUp()
    {
        VM.MoveUp();
        return Task.CompletedTask;
    }

    private Task MoveDown()
    {
        VM.MoveDown();
        return Task.CompletedTask;
    }

    private Task LoadFromTemplate() => VM.LoadFromTemplateAsync();

    private void BeginDrag(JobFolderNode node) => _dragNode = node;

    /// <summary>
    /// A drop with no pending drag, such as something dragged in from outside the tree, is ignored.
    /// </summary>
    private void DropOn(JobFolderNode target)
    {
        if (_dragNode is null)
        {
            return;
        }

        // Drops from this page always nest the dragged node inside the target. `_dragNode` is
        // cleared afterwards so a later drop cannot reuse it.
        VM.ApplyDrop(_dragNode, target, FolderDropZone.Inside);
        _dragNode = null;
    }

    /// <summary>
    /// Called from the text field's `ValueChanged`; because `Immediate` is false there, this fires
    /// when the edit is committed rather than on each keystroke.
    /// </summary>
    private Task Rename(string name)
    {
        VM.RenameSelected(name);
        return Task.CompletedTask;
    }

    private Task Save() => VM.SaveAsync();

    /// <summary>
    /// Refresh reloads from the view model's source, replacing any unsaved edits the load
    /// overwrites.
    /// </summary>
    private Task Refresh() => VM.LoadAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Blazor sequence numbers must be fixed per call site, which is why each builder call uses
        // a literal rather than a counter.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Job Folders")));
        builder.CloseComponent();

        // `IsFixed` true means descendants receive this `VM` instance once and are not re-rendered
        // when the cascaded value changes.
        builder.OpenComponent<CascadingValue<JobFolderTemplateViewModel>>(2);
        builder.AddComponentParameter(3, "Value", VM);
        builder.AddComponentParameter(4, "IsFixed", true);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            RenderToolbar(content, 0);
            RenderBody(content, 1);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// `OpenRegion` gives this helper its own sequence-number space, so its inner numbers can
    /// restart at 0 without clashing with `RenderBody`.
    /// </summary>
    private void RenderToolbar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudToolBar>(0);
        builder.AddComponentParameter(1, "Dense", true);
        builder.AddComponentParameter(2, "Style", "background-color: var(--mud-palette-surface);");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(bar =>
        {
            // `editLocked` is true while an operation is running or when editing is not permitted.
            // Every button except Refresh is disabled when it is set.
            var editLocked = VM.IsBusy || !VM.CanEdit;
            var noCompany = VM.CurrentCompany is null;
            // Subfolder, move and remove act on the selected folder, so they need a selection.
            // Save, Add folder and Load need only a loaded company.
            var noSelection = VM.SelectedFolder is null;

            AddIconButton(bar, 0, SaveIcon, Save, "Save", editLocked || noCompany);
            AddIconButton(bar, 1, RefreshIcon, Refresh, "Refresh", VM.IsBusy);
            AddIconButton(bar, 2, AddFolderIcon, AddFolder, "Add folder", editLocked || noCompany);
            AddIconButton(bar, 3, AddSubfolderIcon, AddSubfolder, "Add subfolder", editLocked || noSelection);
            AddIconButton(bar, 4, MoveUpIcon, MoveUp, "Move up", editLocked || noSelection);
            AddIconButton(bar, 5, MoveDownIcon, MoveDown, "Move down", editLocked || noSelection);
            AddIconButton(bar, 6, RemoveIcon, RemoveFolder, "Remove folder", editLocked || noSelection);

            bar.OpenComponent<MudButton>(7);
            bar.AddComponentParameter(8, "Variant", Variant.Text);
            bar.AddComponentParameter(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadFromTemplate));
            bar.AddComponentParameter(10, "Disabled", editLocked || noCompany);
            bar.AddAttribute(11, "ChildContent", (RenderFragment)(label => label.AddContent(0, "Load from template folder")));
            bar.CloseComponent();

            // The spacer pushes the optional progress indicator to the far end of the toolbar.
            bar.OpenComponent<MudSpacer>(12);
            bar.CloseComponent();

            if (VM.IsBusy)
            {
                bar.OpenComponent<MudProgressCircular>(13);
                bar.AddComponentParameter(14, "Indeterminate", true);
                bar.AddComponentParameter(15, "Size", Size.Small);
                bar.AddComponentParameter(16, "Class", "mr-2");
                bar.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wrapped in a region because it is called once per button with a different outer sequence,
    /// while its inner numbers 0–4 repeat each time.
    /// </summary>
    private void AddIconButton(RenderTreeBuilder builder, int sequence, string icon, Func<Task> onClick, string title, bool disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudIconButton>(0);
        builder.AddComponentParameter(1, "Icon", icon);
        builder.AddComponentParameter(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddComponentParameter(3, "Title", title);
        builder.AddComponentParameter(4, "Disabled", disabled);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderBody(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 ma-2");
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(0);
            paper.AddComponentParameter(1, "Typo", Typo.h6);
            paper.AddComponentParameter(2, "Class", "mb-1");
            paper.AddAttribute(3, "ChildContent", (RenderFragment)(heading => heading.AddContent(0, "Job Folders")));
            paper.CloseComponent();

            paper.OpenComponent<MudText>(4);
            paper.AddComponentParameter(5, "Typo", Typo.body2);
            paper.AddComponentParameter(6, "Class", "mud-text-secondary mb-3");
            paper.AddAttribute(7, "ChildContent", (RenderFragment)(help => help.AddContent(0, HelpText)));
            paper.CloseComponent();

            // With no company loaded, the body shows either the "No company record loaded" message
            // or, while busy, nothing beyond the headings; the toolbar spinner then signals the
            // load.
            if (VM.CurrentCompany is not null)
            {
                paper.OpenComponent<MudGrid>(8);
                paper.AddComponentParameter(9, "Spacing", 3);
                paper.AddAttribute(10, "ChildContent", (RenderFragment)(grid =>
                {
                    grid.OpenComponent<MudItem>(0);
                    grid.AddComponentParameter(1, "xs", 12);
                    grid.AddComponentParameter(2, "md", 6);
                    grid.AddAttribute(3, "ChildContent", (RenderFragment)RenderTree);
                    grid.CloseComponent();

                    grid.OpenComponent<MudItem>(4);
                    grid.AddComponentParameter(5, "xs", 12);
                    grid.AddComponentParameter(6, "md", 6);
                    grid.AddAttribute(7, "ChildContent", (RenderFragment)RenderEditor);
                    grid.CloseComponent();
                }));
                paper.CloseComponent();
            }
            else if (!VM.IsBusy)
            {
                paper.OpenComponent<MudText>(11);
                paper.AddComponentParameter(12, "Typo", Typo.body2);
                paper.AddComponentParameter(13, "Class", "mud-text-secondary");
                paper.AddAttribute(14, "ChildContent", (RenderFragment)(empty => empty.AddContent(0, "No company record loaded.")));
                paper.CloseComponent();
            }
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderTree(RenderTreeBuilder builder)
    {
        // Selection round-trips through the view model: a click raises `SelectedValueChanged`,
        // `Select` updates `VM.SelectedFolder`, and the next render passes it back as
        // `SelectedValue`.
        builder.OpenComponent<MudTreeView<JobFolderNode>>(0);
        builder.AddComponentParameter(1, "Items", TreeItems);
        builder.AddComponentParameter(2, "Hover", true);
        builder.AddComponentParameter(3, "SelectedValue", VM.SelectedFolder);
        builder.AddComponentParameter(4, "SelectedValueChanged", EventCallback.Factory.Create<JobFolderNode>(this, new Action<JobFolderNode>(Select)));
        builder.AddComponentParameter(5, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(6, "AutoExpand", true);
        // The template runs once per item; passing `context.Children` as `Items` lets the tree
        // view apply the same template to each nested level.
        builder.AddAttribute(7, "ItemTemplate", (RenderFragment<ITreeItemData<JobFolderNode>>)(context => item =>
        {
            item.OpenComponent<MudTreeViewItem<JobFolderNode>>(0);
            item.AddComponentParameter(1, "Value", context.Value);
            item.AddComponentParameter(2, "Items", context.Children);
            item.AddComponentParameter(3, "Expanded", context.Expanded);
            item.AddComponentParameter(4, "CanExpand", context.Expandable);
            item.AddComponentParameter(5, "Selected", IsSelected(context));
            item.AddAttribute(6, "BodyContent", (RenderFragment<MudTreeViewItem<JobFolderNode>>)(row => body =>
            {
                body.OpenElement(0, "div");
                body.AddAttribute(1, "draggable", "true");
                // `context.Value` is non-null here because `ToTreeItem` always sets `Value` to its
                // node.
                body.AddAttribute(2, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => BeginDrag(context.Value!)));
                // HTML drag-and-drop only fires drop on an element whose dragover default is
                // cancelled, so without this the rows would not accept drops.
                body.AddEventPreventDefaultAttribute(3, "ondragover", true);
                body.AddAttribute(4, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => DropOn(context.Value!)));
                // Stops the drop from also reaching `ondrop` handlers on enclosing elements.
                body.AddEventStopPropagationAttribute(5, "ondrop", true);
                body.AddContent(6, context.Text);
                body.CloseElement();
            }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// The two branches use different sequence numbers (0–5 and 6–9) so Blazor treats the text
    /// field and the hint as distinct frames when the selection appears or clears.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        var selected = VM.SelectedFolder;
        if (selected is not null)
        {
            builder.OpenComponent<MudTextField<string>>(0);
            builder.AddComponentParameter(1, "Value", selected.Name);
            builder.AddComponentParameter(2, "ValueChanged", EventCallback.Factory.Create<string>(this, Rename));
            builder.AddComponentParameter(3, "Label", "Folder name");
            builder.AddComponentParameter(4, "Immediate", false);
            builder.AddComponentParameter(5, "Disabled", !VM.CanEdit);
            // Keying on `NameRevision` makes Blazor discard and recreate the field whenever the
            // revision changes, dropping any text the field holds internally so it shows
            // `selected.Name` afresh.
            builder.SetKey(VM.NameRevision);
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<MudText>(6);
        builder.AddComponentParameter(7, "Typo", Typo.body2);
        builder.AddComponentParameter(8, "Class", "mud-text-secondary");
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(hint => hint.AddContent(0, "Select a folder to rename it.")));
        builder.CloseComponent();
    }
}
