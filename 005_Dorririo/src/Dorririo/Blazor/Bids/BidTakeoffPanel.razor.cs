/*
 * Shows the open bid as a tree of its items beside a pane holding the current item's header, a row
 * of sub-tab buttons and the chosen sub-tab's body, all built by hand in BuildRenderTree. The view
 * model is taken from a cascading parameter, and its events and property changes only set the
 * _treeDirty or _expandDirty flags. OnPreparingRender then acts on those flags before each render,
 * either rebuilding the tree or expanding down to the current item. Tree selection writes straight
 * back to VM.CurrentItem, and the sub-tab body is keyed on that item so it remounts when the
 * selection moves.
 */
using Cards.Documents;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using DorriRio.Bids;
using Dorririo.UI.Components;
using Calteto.Repository;

namespace DorriRio.Blazor.Bids;

/// <summary>
/// Right panel on the Takeoff tab: a tree of the bid's items, with an
/// item pane beside it holding a header and the item's sub-tabs.
/// </summary>
public class BidTakeoffPanel : ViewModelComponentBase<BidsViewModel>
{
    /// <summary>
    /// Inline SVG markup, passed through HeaderIcon to the header's MudIcon for any scope item that
    /// is not a bid, including when there is none.
    /// </summary>
    private const string PriceIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.563 34.563\"><path fill=\"currentColor\" d=\"M1.6700134,23.702006L13.007996,23.702006C13.095001,23.956004 13.188019,24.210002 13.295013,24.460002 13.813019,25.683009 14.552002,26.779002 15.493011,27.721003 15.576996,27.803996 15.664001,27.883998 15.747009,27.964L1.6700134,27.964C0.74801636,27.964,0,27.215999,0,26.294001L0,25.372004C0,24.450007,0.74801636,23.702006,1.6700134,23.702006z M4.3390198,17.722003L12.864014,17.722003C12.617004,18.611003 12.493011,19.529002 12.493011,20.468005 12.493011,20.978999 12.529999,21.487002 12.604004,21.985003L4.3390198,21.985003C3.4170227,21.985003,2.6690063,21.236003,2.6690063,20.314006L2.6690063,19.392001C2.6690063,18.470004,3.4170227,17.722003,4.3390198,17.722003z M22.179993,14.468004L22.179993,15.517C21.338013,15.636003 20.722015,15.961 20.330017,16.492 19.938019,17.024005 19.740997,17.624003 19.740997,18.288005 19.740997,18.794001 19.851013,19.240001 20.072021,19.623004 20.290009,20.004001 20.575012,20.298999 20.928009,20.511004 21.279022,20.726001 21.768005,20.937999 22.393005,21.156001 23.08902,21.402003 23.539001,21.605006 23.740021,21.765002 23.94101,21.922999 24.042999,22.159999 24.042999,22.471003 24.042999,22.771998 23.94101,23.025996 23.740021,23.239009 23.539001,23.452006 23.222015,23.557002 22.794006,23.557002 21.878021,23.557002 21.338013,23.061 21.175995,22.070002L19.417023,22.529002C19.772003,24.103999,20.692993,24.969996,22.179993,25.122996L22.179993,26.475001 23.317993,26.475001 23.317993,25.117C24.210999,25.023005 24.893005,24.711009 25.365997,24.180995 25.83902,23.650996 26.075012,22.991008 26.075012,22.197001 26.075012,21.679004 25.960022,21.228 25.731995,20.841006 25.501007,20.456004 25.196014,20.151004 24.811005,19.932002 24.428009,19.713 23.895996,19.478999 23.222015,19.232005 22.606018,19.008006 22.205994,18.818004 22.018005,18.666003 21.830017,18.511004 21.737,18.292003 21.737,18.006999 21.737,17.726001 21.834015,17.487002 22.029999,17.290004 22.223022,17.092006 22.481018,16.995006 22.802002,16.995006 23.442993,16.995006 23.912994,17.436 24.218994,18.318004L25.787994,17.675006C25.412994,16.389003,24.588013,15.67,23.317993,15.517L23.317993,14.468004z M1.6700134,11.851999L17.184021,11.851999C16.57901,12.242998 16.015015,12.698 15.497009,13.214998 14.652008,14.060999 13.96701,15.036005 13.462006,16.112002L1.6700134,16.112002C0.74801636,16.112002,0,15.364,0,14.442003L0,13.523004C0,12.601,0.74801636,11.851999,1.6700134,11.851999z M22.748993,11.214998C27.860016,11.214998 32.003021,15.357004 32,20.475001 32,25.586009 27.856995,29.728999 22.746002,29.728999 20.718018,29.728999 18.841003,29.074 17.317017,27.967997 15.858002,26.906001 14.714996,25.426005 14.074005,23.704997 13.867004,23.157008 13.713013,22.583003 13.615997,21.988002 13.536011,21.494006 13.492004,20.989001 13.492004,20.471003 13.492004,19.516002 13.636017,18.594005 13.907013,17.725001 14.084015,17.164004 14.307007,16.626002 14.582001,16.115001 15.606995,14.194002 17.287018,12.681002 19.325012,11.869005 20.384003,11.448 21.540009,11.214998 22.748993,11.214998z M1.6700134,5.9800042L19.088013,5.9800042C20.01001,5.9800042,20.759003,6.7279977,20.759003,7.6500024L20.759003,8.5719995C20.759003,9.4940042,20.01001,10.241998,19.088013,10.241998L1.6700134,10.241998C0.74801636,10.241998,0,9.4940042,0,8.5719995L0,7.6500024C0,6.7279977,0.74801636,5.9800042,1.6700134,5.9800042z M4.3390198,0L21.757019,0C22.679016,8.7958597E-08,23.427002,0.74800125,23.427002,1.6699987L23.427002,2.5920033C23.427002,3.5140003,22.679016,4.2630009,21.757019,4.2630009L4.3390198,4.2630009C3.4170227,4.2630009,2.6690063,3.5140003,2.6690063,2.5920033L2.6690063,1.6699987C2.6690063,0.74800125,3.4170227,8.7958597E-08,4.3390198,0z\" /></svg>";

    /// <summary>
    /// Inline SVG markup used as the header icon only when the current scope item is an IBid.
    /// </summary>
    private const string BidIcon = "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-1.28 -1.28 34.56 34.56\"><path fill=\"currentColor\" d=\"M13.5,18.199993L23.5,18.199993 23.5,20.199993 13.5,20.199993z M13.5,14.299996L27,14.299996 27,16.299997 13.5,16.299997z M13.5,10.4L27,10.4 27,12.400001 13.5,12.400001z M4.6000366,7.5999802L2.2999878,7.7999925 4.5,27.000017 6.5,26.800003z M13.5,6.5000042L27,6.5000042 27,8.5000056 13.5,8.5000056z M8.4000244,3.8999962L6.2999878,4.0999783 8.4000244,25.900009 8.4000244,7.1999859 8.4000244,5.1999849z M10.5,2.0000014L10.5,3.699984 10.5,5.0000032 10.5,7.0000042 10.5,24.599991 23.700012,24.599991 25.799988,24.599991 27.799988,24.599991 29.900024,24.599991 29.900024,2.0000014 27.700012,2.0000014z M8.5,0L32,0 32,26.699997 28.799988,26.699997 6.6000366,28.800005 2.5,29.199999 0,6.0999793 4.4000244,5.6999854 4.1000366,2.2999891 8.5,1.8999953z\" /></svg>";

    /// <summary>
    /// Active sub-tab index for the item pane.
    /// </summary>
    private int _takeoffTab;

    /// <summary>
    /// The position of each name is the _takeoffTab value that the switch in BuildRenderTree maps
    /// to a panel, so the names and the switch cases must be kept in the same order.
    /// </summary>
    private static readonly string[] SubTabNames =
    [
        "Takeoff", "Scope", "Exclusions", "Rates", "Summary", "Material Prices"
    ];

    /// <summary>
    /// The tree nodes, cached as a plain collection so re-renders don't
    /// rebuild it.
    /// </summary>
    public IReadOnlyCollection<TreeItemData<IDocumentVM>> TreeItems { get; private set; }
        = [];

    /// <summary>
    /// OnParametersSet copies this into VM on every parameter pass, so this cascaded model is the
    /// one the component works with.
    /// </summary>
    [CascadingParameter]
    public BidsViewModel CascadedVm { get; set; }

    /// <summary>The checked rows on the Takeoff tab, shared with the tab panel.</summary>
    private HashSet<IBidItem> _selectedItems = [];

    /// <summary>The tree's actual selection: the model's current item.</summary>
    private IDocumentVM SelectedTreeValue => VM.CurrentItem;

    /// <summary>
    /// Null when the current item is not an IJobScope, and that null is then passed as Item to the
    /// Scope and Exclusions tabs.
    /// </summary>
    private IJobScope CurrentJobScope => VM.CurrentItem as IJobScope;

    /// <summary>
    /// Identifies what the detail pane is showing, so the sub-tab body
    /// remounts when the current item changes.
    /// </summary>
    private string DetailKey => VM.CurrentItem is IHaveId h && !string.IsNullOrEmpty(h.Id)
        ? h.Id
        : VM.CurrentItem?.GetHashCode().ToString() ?? "none";

    /// <summary>
    /// Reads CurrentScopeItem, not CurrentItem. IBidPrice is tested first, so an object that is
    /// both a price and a bid shows its Name, and anything else shows an empty header.
    /// </summary>
    private string HeaderText => VM.CurrentScopeItem switch
    {
        IBidPrice p => p.Name ?? string.Empty,
        IBid bid => bid.number ?? string.Empty,
        _ => string.Empty
    };

    /// <summary>
    /// Any value that is not an IBid, including null, gets PriceIcon.
    /// </summary>
    private string HeaderIcon => VM.CurrentScopeItem is IBid
        ? BidIcon
        : PriceIcon;

    protected override void OnParametersSet()
    {
        // VM is assigned before the base call, so whatever the base class does during
        // OnParametersSet already sees the cascaded model.
        VM = CascadedVm;
        base.OnParametersSet();
    }

    // New sections must appear in the tree even though the collection
    // instance is stable.
    private IDisposable _itemAddedSub;

    protected override void OnViewModelChanged()
    {
        // The old subscription is dropped first, so switching models leaves no handler attached to
        // the previous model's ItemAdded.
        _itemAddedSub?.Dispose();
        _itemAddedSub = null;

        if (VM is null)
        {
            // With no model there is nothing to subscribe to, and an empty tree renders nothing.
            TreeItems = [];
            return;
        }

        // Only marks the tree dirty and asks for a render; the rebuild itself happens in
        // OnPreparingRender, so several additions in a row lead to one rebuild.
        _itemAddedSub = VM.ItemAdded.Subscribe(_ =>
        {
            _treeDirty = true;
            RequestRender();
        });

        // Rebuild the tree when a different bid is opened.
        ObservePath<bidVM>(() => VM.CurrentBid);

        // Builds the tree right away for the new model instead of waiting for a property change.
        BuildTree();
    }

    /// <summary>
    /// Returns the children collection for item view models and null for everything else.
    /// </summary>
    protected override System.Collections.IEnumerable ChildCollections(object source)
        => source is IBidItemVM vm ? new object[] { vm.children } : null;

    private bool _treeDirty;
    private bool _expandDirty;

    /// <summary>
    /// Bid changes need a full rebuild, while selection changes only need the path to the new item
    /// expanded. Other property names set no flag.
    /// </summary>
    protected override void OnObservedPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(VM.CurrentBid):
            case nameof(VM.CurrentBids):
                _treeDirty = true;
                break;
            case nameof(VM.CurrentItem):
            case nameof(VM.CurrentScopeItem):
                _expandDirty = true;
                break;
        }
    }

    protected override void OnPreparingRender()
    {
        // A rebuild takes priority and clears both flags, because BuildTree already calls
        // ExpandToCurrent.
        if (_treeDirty)
        {
            _treeDirty = false;
            _expandDirty = false;
            BuildTree();
        }
        else if (_expandDirty)
        {
            _expandDirty = false;
            ExpandToCurrent();
        }
        // Runs on every render, whichever flag was set, so label edits show up even when the node
        // objects are reused.
        RefreshTreeLabels(TreeItems);
    }

    private bool IsItemSelected(ITreeItemData<IDocumentVM> context)
    {
        // Matches by reference or by Id. The Id test uses ==, so two different objects that share
        // an Id, or that both have a null Id, count as selected.
        var current = VM.CurrentItem;
        return current is not null
            && context.Value is { } item
            && (ReferenceEquals(current, item) || current.Id == item.Id);
    }

    /// <summary>Inactive rows render dimmed.</summary>
    private static bool IsInactive(IDocumentVM value)
        => value is IBidItem { IsActive: false };

    /// <summary>
    /// A null value, such as the tree clearing its selection, is ignored, so the current item stays
    /// as it was.
    /// </summary>
    private void OnSelectedValueChanged(IDocumentVM value)
    {
        if (value is null)
            return;

        VM.CurrentItem = value;
        // Recording the Id here stops ExpandToCurrent from expanding again for an item the user
        // picked in the tree. This leaves the user's own expand and collapse choices alone.
        _expandedForId = value.Id;
        // The checked rows belonged to the previous item, so they are dropped when the selection
        // moves.
        _selectedItems.Clear();
    }

    /// <summary>
    /// Replaces the set instead of copying it, so this component and TakeoffTabPanel keep the same
    /// instance.
    /// </summary>
    private void OnTakeoffSelectionChanged(HashSet<IBidItem> selected)
        => _selectedItems = selected;

    private void BuildTree()
    {
        if (VM.CurrentBid is null)
        {
            TreeItems = [];
            return;
        }

        // One root node for each entry in CurrentBids that is an IDocumentVM; any other entries
        // are skipped.
        TreeItems = VM.CurrentBids.OfType<IDocumentVM>()
            .Select(b => (TreeItemData<IDocumentVM>)new BidHybridTreeItem(b))
            .ToList();

        // The nodes are new objects with nothing expanded yet, so the guard is reset to let
        // ExpandToCurrent open the path again even if the same item is still current.
        _expandedForId = null;
        ExpandToCurrent();
    }

    private string _expandedForId;

    /// <summary>
    /// Expands the ancestors of the current item once per selection, so
    /// expanding a node afterwards is not undone by every re-render.
    /// </summary>
    private void ExpandToCurrent()
    {
        // Example: with current Id "A", the first call expands the path and stores "A". Later
        // renders return at the guard until a different Id becomes current. A null or empty Id
        // never expands anything.
        var currentId = VM.CurrentItem?.Id;

        if (string.IsNullOrEmpty(currentId) || currentId == _expandedForId)
            return;

        _expandedForId = currentId;

        foreach (var node in TreeItems)
            ExpandPath(node, currentId);
    }

    /// <summary>
    /// Walks the tree children first and returns true when this node or any node below it has the
    /// current Id. Every child is visited, because |= always evaluates its right side. Example: for
    /// root R, then S, then current C, C returns true, so S and then R are expanded. C itself is
    /// also expanded if it has children.
    /// </summary>
    private static bool ExpandPath(TreeItemData<IDocumentVM> node, string currentId)
    {
        var isCurrent = node.Value?.Id == currentId;
        var childMatched = false;

        foreach (var child in node.Children?.OfType<TreeItemData<IDocumentVM>>()
            ?? Array.Empty<TreeItemData<IDocumentVM>>())
        {
            childMatched |= ExpandPath(child, currentId);
        }

        // Nodes that cannot expand are left as they are, but they still pass the match up to their
        // parent.
        if ((childMatched || isCurrent) && node.Expandable)
            node.Expanded = true;

        return isCurrent || childMatched;
    }

    /// <summary>
    /// Re-applies the tree labels on every render: the tree's Text strings
    /// are otherwise baked into the stable Items collection and would stay stale.
    /// </summary>
    private static void RefreshTreeLabels(IEnumerable<TreeItemData<IDocumentVM>> nodes)
    {
        // Nodes without a Value keep their existing Text, while their children are still visited.
        if (nodes is null)
            return;

        foreach (var node in nodes)
        {
            if (node.Value is { } value)
                node.Text = BidHybridTreeItem.Label(value);

            if (node.Children is not null)
                RefreshTreeLabels(node.Children.OfType<TreeItemData<IDocumentVM>>());
        }
    }

    public override void Dispose()
    {
        // Disposing the ItemAdded subscription stops the model from calling RequestRender on a
        // disposed component.
        _itemAddedSub?.Dispose();
        _itemAddedSub = null;

        base.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // VM is checked with ?. here, and again where IsBusy is read inside the fragment.
        if (VM?.CurrentBid is null)
        {
            // The fragment below reads VM again when it is rendered, which is why it also uses ?.
            // on VM.
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.body2);
            builder.AddComponentParameter(2, "Class", "pa-4");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
                content.AddContent(4, VM?.IsBusy == true ? "Loading bid..." : "Bid not loaded.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "bh-prices");

        // Tree
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "bh-tree");
        // The sequence numbers are fixed literals, so the renderer can line up each frame with the
        // one from the previous render.
        builder.OpenComponent<MudTreeView<IDocumentVM>>(9);
        // IReadOnlyCollection is covariant, which lets the list of TreeItemData pass as the
        // interface type that Items takes.
        builder.AddComponentParameter(10, "Items", (IReadOnlyCollection<ITreeItemData<IDocumentVM>>)TreeItems);
        builder.AddComponentParameter(11, "Hover", true);
        builder.AddComponentParameter(12, "Dense", true);
        // The tree's selection always mirrors VM.CurrentItem, and changes flow back only through
        // OnSelectedValueChanged.
        builder.AddComponentParameter(13, "SelectedValue", SelectedTreeValue);
        builder.AddComponentParameter(14, "SelectedValueChanged",
            EventCallback.Factory.Create<IDocumentVM>(this, OnSelectedValueChanged));
        builder.AddComponentParameter(15, "SelectionMode", SelectionMode.SingleSelection);
        builder.AddComponentParameter(16, "AutoExpand", true);
        builder.AddAttribute(17, "ItemTemplate", (RenderFragment<ITreeItemData<IDocumentVM>>)(context => item =>
        {
            item.OpenComponent<MudTreeViewItem<IDocumentVM>>(18);
            item.AddComponentParameter(19, "Value", context.Value);
            item.AddComponentParameter(20, "Items", context.Children);
            item.AddComponentParameter(21, "CanExpand", context.Expandable);
            item.AddComponentParameter(22, "ExpandOnClick", true);
            item.AddComponentParameter(23, "Text", context.Text);
            item.AddComponentParameter(24, "Icon", context.Icon);
            item.AddComponentParameter(25, "Class", IsInactive(context.Value) ? "bh-tree-inactive" : null);
            // Selected is worked out per row with IsItemSelected, so the highlight follows the
            // model's current item by Id even when the tree holds a different object for it.
            item.AddComponentParameter(26, "Selected", IsItemSelected(context));
            item.AddComponentParameter(27, "Expanded", context.Expanded);
            // Writes the user's expand or collapse back onto the node, so the state survives
            // re-renders and ExpandPath sees it.
            item.AddComponentParameter(28, "ExpandedChanged",
                EventCallback.Factory.Create<bool>(this, expanded => { context.Expanded = expanded; }));
            item.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();

        // Item pane
        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "bh-itempane");

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "bh-itemheader");
        builder.OpenComponent<MudIcon>(34);
        builder.AddComponentParameter(35, "Icon", HeaderIcon);
        builder.AddComponentParameter(36, "Size", Size.Small);
        builder.CloseComponent();
        builder.OpenElement(38, "span");
        builder.AddContent(39, HeaderText);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "bh-tabs");
        builder.AddAttribute(43, "role", "tablist");
        for (var i = 0; i < SubTabNames.Length; i++)
        {
            // A copy is needed because the for loop shares one i among all the closures. Without
            // it, every button would set _takeoffTab to 6, and 6 matches no case.
            var index = i;
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "role", "tab");
            // On an inactive tab this concatenates null, which leaves the class as "bh-tab " with
            // a trailing space.
            builder.AddAttribute(47, "class", "bh-tab " + (_takeoffTab == index ? "active" : null));
            builder.AddAttribute(48, "aria-selected", _takeoffTab == index);
            builder.AddAttribute(49, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => { _takeoffTab = index; }));
            builder.AddContent(50, SubTabNames[index]);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "bh-subbody");
        // When DetailKey changes, the whole sub-tab body is discarded and mounted again, so child
        // components do not keep state from the previously selected item. Switching tabs alone
        // does not change the key.
        builder.SetKey(DetailKey);
        switch (_takeoffTab)
        {
            // Passes the shared checked-row set down and takes replacements back through
            // OnTakeoffSelectionChanged.
            case 0:
                builder.OpenComponent<TakeoffTabPanel>(54);
                builder.AddComponentParameter(55, "SelectedItems", _selectedItems);
                builder.AddComponentParameter(56, "SelectedItemsChanged",
                    EventCallback.Factory.Create<HashSet<IBidItem>>(this, OnTakeoffSelectionChanged));
                builder.CloseComponent();
                break;
            // Cases 1 and 2 use the same component and differ only in the ForExclusions flag.
            case 1:
                builder.OpenComponent<BidScopeTabs>(57);
                builder.AddComponentParameter(58, "Item", CurrentJobScope);
                builder.AddComponentParameter(59, "ForExclusions", false);
                builder.CloseComponent();
                break;
            case 2:
                builder.OpenComponent<BidScopeTabs>(60);
                builder.AddComponentParameter(61, "Item", CurrentJobScope);
                builder.AddComponentParameter(62, "ForExclusions", true);
                builder.CloseComponent();
                break;
            // The remaining panels get no parameters from this component.
            case 3:
                builder.OpenComponent<BidRatesPanel>(63);
                builder.CloseComponent();
                break;
            case 4:
                builder.OpenComponent<BidSummaryPanel>(64);
                builder.CloseComponent();
                break;
            case 5:
                builder.OpenComponent<RepriceScopePanel>(65);
                builder.CloseComponent();
                break;
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
