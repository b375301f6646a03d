/*
 * Links a document to its parent and derives its hierarchy id from the parent's. It then recurses
 * through the document's children, so a whole subtree moves together.
 */
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents;

public static class ParentExtensions
{
    static HierarchyIdService hierarchyService = new HierarchyIdService();

    public static void SetMyParent(this IHaveParent item, IDocument? parent)
    {
        item.parentId = parent?.Id;
        if (parent is IHaveParent hp && hp.HierarchyId.NotEmpty())
        {
            item.HierarchyId = hierarchyService.CreateHierarchyId(hp.HierarchyId);
        }
        else if (parent != null)
        {
            // A parent without a hierarchy id yields a root-level id. A null parent clears
            // parentId but leaves HierarchyId unchanged.
            item.HierarchyId = hierarchyService.CreateHierarchyId(null);
        }

        if (item is IHaveChildren { Children: { } now })
        {
            foreach (var child in now.OfType<IHaveParent>())
            {
                child.SetMyParent(item);
            }
        }
    }
}
