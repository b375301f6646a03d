using Cards.Documents;
using Dorririo.UI.ViewModels;
using MudBlazor;
using Calteto.Repository;

namespace Dorririo.UI.Components.BidComponents;

/// <summary>
/// A node of the bid takeoff tree: a bid or one of its items, with the item's children as child
/// nodes once loaded.
/// </summary>
public sealed class BidTreeItem : TreeItemData<IDocument>
{
    private readonly BidsViewModel _vm;

    public BidTreeItem(IDocument item, BidsViewModel vm)
    {
        _vm = vm;
        Value = item;
        Text = (item as TDocument)?.DisplayDescription ?? item.Id;
    }

    /// <summary>The document's id, which names the node in the saved expansion state.</summary>
    public string Id => Value!.Id;

    /// <summary>Loads the children of the item once; an item with none cannot expand.</summary>
    public void EnsureChildrenLoaded()
    {
        if (Children is not null) return;
        if (Value is IBidItem item)
        {
            using var set = item.Children(_vm.Locator);
            Children = set.OfType<IDocument>().Select(child => (ITreeItemData<IDocument>)new BidTreeItem(child, _vm)).ToList();
        }
        else
        {
            Children = [];
        }
        Expandable = Children.Count > 0;
    }
}
