/*
 * Builds a folder tree from a year's job template folder in a drive listing. TryReadAsync looks
 * among the children of "root" for a folder that is not a library root and whose name matches
 * TemplateFolderName(year), ignoring case. It returns null when no such folder exists; otherwise
 * CopyChildrenAsync walks the template depth first, making one ListChildrenAsync call per folder
 * it visits and awaiting each call in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Cards.Documents;

public static class JobTemplateFolderReader
{
    public static async Task<IReadOnlyList<JobFolderNode>?> TryReadAsync(
        IFolderListing listing,
        int year,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(listing);

        IReadOnlyList<DriveChild> topLevel = await listing.ListChildrenAsync("root", cancellationToken);
        string templateName = JobFolderTree.TemplateFolderName(year);
        // When several folders match the name, the first one in listing order is used.
        DriveChild? template = topLevel.FirstOrDefault(child =>
            child.IsFolder &&
            !JobFolderTree.IsLibraryRoot(child.Id) &&
            string.Equals(child.Name, templateName, StringComparison.OrdinalIgnoreCase));

        if (template == null)
        {
            return null;
        }

        return await CopyChildrenAsync(listing, template.Id, cancellationToken);
    }

    private static async Task<List<JobFolderNode>> CopyChildrenAsync(
        IFolderListing listing,
        string parentItemId,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<DriveChild> children = await listing.ListChildrenAsync(parentItemId, cancellationToken);
        var nodes = new List<JobFolderNode>();

        foreach (DriveChild child in children)
        {
            // Files, folders with blank names and library roots are skipped, and their subtrees
            // are never listed.
            if (!child.IsFolder || string.IsNullOrWhiteSpace(child.Name) || JobFolderTree.IsLibraryRoot(child.Id))
            {
                continue;
            }

            var node = new JobFolderNode { Name = child.Name };
            // Each subtree is read completely before the next sibling is listed, and the
            // cancellation token is passed down to every level.
            List<JobFolderNode> grandchildren = await CopyChildrenAsync(listing, child.Id, cancellationToken);
            foreach (JobFolderNode grandchild in grandchildren)
            {
                node.Children.Add(grandchild);
            }

            nodes.Add(node);
        }

        return nodes;
    }
}
