using Cards.Documents;
using Dorririo.UI.ViewModels;
using MudBlazor;
using Calteto.Repository;

namespace Dorririo.UI.Components.JobComponents;

/// <summary>
/// A node of the job's schedule-of-values tree: the job or one of its SOV items, with the item's
/// children as child nodes once loaded.
/// </summary>
public sealed class SOVTreeItem : TreeItemData<ISOV>
{
    private readonly JobInfoViewModel _vm;

    public SOVTreeItem(ISOV item, JobInfoViewModel vm)
    {
        _vm = vm;
        Value = item;
        Text = (item as TDocument)?.DisplayDescription ?? item.Id;
    }

    /// <summary>The document's id, which names the node in the saved expansion state.</summary>
    public string Id => Value!.Id;

    /// <summary>Loads the children of the item once from the job's repository; without one, none.</summary>
    public void EnsureChildrenLoaded()
    {
        if (Children is not null) return;
        if (_vm.Repository is { } repository)
        {
            using var set = repository.SOVChildren(Value!);
            Children = set.Select(child => (ITreeItemData<ISOV>)new SOVTreeItem(child, _vm)).ToList();
        }
        else
        {
            Children = [];
        }
        Expandable = Children.Count > 0;
    }
}
