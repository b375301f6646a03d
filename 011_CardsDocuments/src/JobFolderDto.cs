namespace Cards.Documents;

/// <summary>
/// Plain folder name and subfolders for SaveJobFolders on DriveDocumentRequest.
/// </summary>
public sealed class JobFolderDto
{
    public string? Name { get; set; }

    public List<JobFolderDto>? Children { get; set; }

    /// <summary>
    /// From editor nodes to body; skips blank names.
    /// </summary>
    public static List<JobFolderDto> From(IEnumerable<JobFolderNode> nodes)
    {
        // Never returns null; a null input gives an empty list, so the body always has a list.
        var dtos = new List<JobFolderDto>();
        if (nodes is null)
        {
            return dtos;
        }

        foreach (var node in nodes)
        {
            // A blank parent is skipped along with its whole subtree, matching the clone rules in
            // JobFolderTree.
            if (node is null || string.IsNullOrWhiteSpace(node.Name))
            {
                continue;
            }

            dtos.Add(new JobFolderDto
            {
                Name = node.Name,
                Children = From(node.Children)
            });
        }

        return dtos;
    }

    /// <summary>
    /// From the body back into editor nodes. Missing names are dropped.
    /// </summary>
    public static List<JobFolderNode> ToNodes(IEnumerable<JobFolderDto>? folders)
    {
        var nodes = new List<JobFolderNode>();
        if (folders is null)
        {
            return nodes;
        }

        foreach (var folder in folders)
        {
            if (folder is null || string.IsNullOrWhiteSpace(folder.Name))
            {
                continue;
            }

            var node = new JobFolderNode { Name = folder.Name };
            // A null Children list reads as no subfolders.
            foreach (var child in ToNodes(folder.Children))
            {
                node.Children.Add(child);
            }

            nodes.Add(node);
        }

        return nodes;
    }
}
