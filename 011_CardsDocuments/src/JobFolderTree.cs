using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Cards.Documents;

/// <summary>
/// Pure shape rules for the per-Job folder tree, without UI types.
/// Uses string only at the folder picker seam. Template read injected by Presentation.
/// </summary>
public static class JobFolderTree
{
    /// <summary>
    /// Drive file name characters Cards will reject in a folder name.
    /// </summary>
    public static readonly char[] DisallowedNameCharacters = ['"', '*', ':', '<', '>', '?', '/', '\\', '|'];

    /// <summary>
    /// Fallback when the template folder can't be read. The 17 standard folders to match Python's FOLDERS list.
    /// </summary>
    public static readonly string[] FallbackTopLevelNames =
    [
        "00 - Bids",
        "01 - Review",
        "02 - Approval",
        "03 - Contract - Billing",
        "04 - Design - General",
        "05 - Extras",
        "06 - Project Manager -",
        "07 - Detailer -",
        "08 - Fabrication",
        "09 - Field Dims",
        "10 - Field Work",
        "11 - Incoming",
        "12 - Misc. Paperwork",
        "13 - Photos",
        "14 - Inspection Request Forms",
        "15 - Schedule",
        "16 - Vendor Quotes"
    ];

    /// <summary>
    /// Shared name used for new folders.
    /// </summary>
    public const string NewFolderName = "New folder";

    /// <summary>
    /// Reserved id Google uses for the root of any Drive.
    /// </summary>
    public const string LibraryRootId = "root";

    public const string DisallowedCharacterMessage =
        "Folder names can't contain \" * : < > ? / \\ |.";

    public const string LeadingOrTrailingDotMessage =
        "Folder names can't start or end with a dot.";

    public const string EmptyNameMessage = "Enter a folder name.";

    public const string EdgeSpaceWarning = "This name has a leading or trailing space.";

    /// <summary>
    /// Template folder name for the given year matching Python's <c>source_folder_name</c> rule.
    /// </summary>
    /// <param name="year">Calendar year.</param>
    /// <returns>Two-digit year followed by "-000".</returns>
    public static string TemplateFolderName(int year)
    {
        // Math.Abs keeps a negative year from printing a minus sign; year 2025 gives "25-000" and
        // year 7 gives "07-000".
        var twoDigit = Math.Abs(year % 100);
        return $"{twoDigit:00}-000";
    }

    /// <summary>
    /// A folder id that names the whole Drive rather than one node. Blank falls back to that.
    /// </summary>
    public static bool IsLibraryRoot(string itemId) =>
        string.IsNullOrWhiteSpace(itemId) || string.Equals(itemId, LibraryRootId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether the tree holds anything to hand back. The editor seeds its nodes with an empty folder, so that is no proof the person changed anything.
    /// </summary>
    public static bool HasNamedFolder(IEnumerable<JobFolderNode>? nodes)
    {
        if (nodes is null)
        {
            return false;
        }

        foreach (var node in nodes)
        {
            if (node is null)
            {
                continue;
            }

            // A blank folder counts when any folder under it has a name.
            if (!string.IsNullOrWhiteSpace(node.Name) || HasNamedFolder(node.Children))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The same question on the saved copy. A blank name is not a folder, so it cannot be what an empty seed looks like.
    /// </summary>
    public static bool HasNamedFolder(IEnumerable<JobFolderDto>? nodes)
    {
        if (nodes is null)
        {
            return false;
        }

        foreach (var node in nodes)
        {
            if (node is null)
            {
                continue;
            }

            if (!string.IsNullOrWhiteSpace(node.Name) || HasNamedFolder(node.Children))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Used when the template folder can't be read. The 17 standard folders to match Python's FOLDERS list.
    /// </summary>
    public static void SeedFallback(IList<JobFolderNode> root)
    {
        ArgumentNullException.ThrowIfNull(root);

        // Clear runs first, so any earlier contents are always replaced, never appended to.
        root.Clear();
        foreach (var name in FallbackTopLevelNames)
        {
            root.Add(new JobFolderNode { Name = name });
        }
    }

    /// <summary>
    /// Replaces the tree with a read of the template folder, or with the 17 standard folders when the read failed.
    /// </summary>
    /// <param name="target">Tree to replace.</param>
    /// <param name="read">Result of reading the template folder, or null when the read failed.</param>
    /// <param name="year">Year the template folder name is built from.</param>
    /// <returns>Whether the tree came from the template.</returns>
    public static TemplateApplyResult ApplyTemplateRead(IList<JobFolderNode> target, IReadOnlyList<JobFolderNode>? read, int year)
    {
        ArgumentNullException.ThrowIfNull(target);

        var name = TemplateFolderName(year);

        // A failed read falls back to the standard list rather than leaving the tree empty;
        // LoadedFromTemplate is false then.
        if (read is null)
        {
            SeedFallback(target);
            return new TemplateApplyResult(false, $"Could not read {name}. Filled the 17 standard folders. Save to keep them.");
        }

        Replace(target, read);
        return new TemplateApplyResult(true, $"Loaded the folder tree from {name}. Files in the template were not copied. Save to keep this list.");
    }

    /// <summary>
    /// The folder the person picked is a template, so the editor takes its folder names. Files in it are not brought across.
    /// </summary>
    /// <param name="target">Tree to replace.</param>
    /// <param name="pickedFolder">The folder they chose, or null when they cancelled.</param>
    public static FolderPickResult ApplyPickedFolder(IList<JobFolderNode> target, string? pickedFolder)
    {
        ArgumentNullException.ThrowIfNull(target);

        // A blank path counts as cancelled and leaves the tree unchanged.
        if (string.IsNullOrWhiteSpace(pickedFolder))
        {
            return FolderPickResult.Cancelled;
        }

        IReadOnlyList<JobFolderNode> read;

        try
        {
            read = ReadSubfolderTree(pickedFolder);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return new FolderPickResult(false, $"Could not read {pickedFolder}. The template was not changed.");
        }

        Replace(target, read);

        // Built from the path after the read, so the message shows the folder's own name rather
        // than its full path.
        var chosenName = new DirectoryInfo(pickedFolder).Name;
        return new FolderPickResult(true, $"Loaded the folder tree from {chosenName}. Files in the template were not copied. Save to keep this list.");
    }

    /// <summary>
    /// Reads the subfolders of a folder into a tree, each node carrying its own subfolders. Files are not read.
    /// </summary>
    /// <param name="folderPath">Folder whose subfolders become this tree.</param>
    public static IReadOnlyList<JobFolderNode> ReadSubfolderTree(string folderPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(folderPath);

        var directory = new DirectoryInfo(folderPath);
        if (!directory.Exists)
        {
            throw new DirectoryNotFoundException($"Could not find folder {folderPath}.");
        }

        // The starting folder is marked visited up front, so a link inside it that leads back to
        // it lists the link's name but never reads it again.
        var visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { directory.FullName };
        return ReadChildren(directory, visited);
    }

    private static List<JobFolderNode> ReadChildren(DirectoryInfo directory, HashSet<string> visited)
    {
        var nodes = new List<JobFolderNode>();

        foreach (var subdirectory in directory.EnumerateDirectories())
        {
            var node = new JobFolderNode { Name = subdirectory.Name };

            // A folder with two names points at the same place twice. Read it once, where it first appears.
            if (visited.Add(subdirectory.FullName))
            {
                foreach (var child in ReadChildren(subdirectory, visited))
                {
                    node.Children.Add(child);
                }
            }

            nodes.Add(node);
        }

        return nodes;
    }

    /// <summary>
    /// Replaces the contents of target with a deep copy of source. Entries with an empty name are not copied.
    /// </summary>
    /// <param name="target">Tree to replace.</param>
    /// <param name="source">Tree to copy. May be null or empty, which leaves target empty.</param>
    public static void Replace(IList<JobFolderNode> target, IEnumerable<JobFolderNode>? source)
    {
        ArgumentNullException.ThrowIfNull(target);

        // The target is cleared even when the source is null, so a null source empties it.
        target.Clear();

        if (source is null)
        {
            return;
        }

        foreach (var node in source)
        {
            // Copying rather than adding the source nodes means later edits to target never reach
            // the source tree.
            var copy = CloneNamed(node);
            if (copy is not null)
            {
                target.Add(copy);
            }
        }
    }

    /// <summary>
    /// Checks a name that has not been committed. Blank is an error. Dots at either end are an
    /// error because Google already rejects them and a late surprise helps nobody. Leading and
    /// trailing whitespace is allowed but flagged, since it is almost never intended and easy to
    /// miss in a list.
    /// </summary>
    /// <param name="name">Name as typed.</param>
    /// <returns>Whether the name should be accepted, with a note to show when there is one.</returns>
    public static FolderNameValidation ValidateName(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return FolderNameValidation.Reject(EmptyNameMessage);
        }

        // Control characters are rejected with the same message as the listed characters.
        if (name.IndexOfAny(DisallowedNameCharacters) >= 0 || name.Any(char.IsControl))
        {
            return FolderNameValidation.Reject(DisallowedCharacterMessage);
        }

        // The dot rule is checked on the trimmed name, so " .x" is rejected too, not just passed
        // with a space warning.
        var trimmed = name.Trim();
        if (trimmed.StartsWith('.') || trimmed.EndsWith('.'))
        {
            return FolderNameValidation.Reject(LeadingOrTrailingDotMessage);
        }

        // A name with edge spaces is accepted and stored as typed; only the warning tells it
        // apart.
        return string.Equals(name, trimmed, StringComparison.Ordinal)
            ? FolderNameValidation.Accept()
            : FolderNameValidation.Accept(EdgeSpaceWarning);
    }

    /// <summary>Adds a top-level folder. If a selection exists, the folder is inserted after it
    /// at the same level; otherwise it is appended. Returns the new node.</summary>
    /// <param name="root">Mutable root collection. Must not be null.</param>
    /// <param name="selected">Sibling anchor, or null to append at end.</param>
    /// <returns>The new node.</returns>
    public static JobFolderNode AddFolder(IList<JobFolderNode> root, JobFolderNode? selected)
    {
        ArgumentNullException.ThrowIfNull(root);
        return InsertFolder(root, selected, NewFolderName);
    }

    /// <summary>Validates a name and then adds, so the editor only ever sees results that can pass
    /// back through the model. Folder is null and nothing is added when the name is rejected.</summary>
    public static FolderNameValidation TryAddFolder(IList<JobFolderNode> root, JobFolderNode? selected, string? name, out JobFolderNode? folder)
    {
        ArgumentNullException.ThrowIfNull(root);

        var validation = ValidateName(name);
        if (!validation.Accepted)
        {
            folder = null;
            return validation;
        }

        // Validation has passed here, so name cannot be null or blank.
        folder = InsertFolder(root, selected, name!);
        return validation;
    }

    /// <summary>Adds a subfolder to an existing node at the end of that node's children.</summary>
    /// <param name="parent">Node to receive the child. Must not be null.</param>
    /// <returns>The new node.</returns>
    public static JobFolderNode AddSubfolder(JobFolderNode parent)
    {
        ArgumentNullException.ThrowIfNull(parent);
        return InsertSubfolder(parent, NewFolderName);
    }

    /// <summary>Validates a name and then adds the subfolder. Folder is null and nothing is
    /// added when the name is rejected.</summary>
    public static FolderNameValidation TryAddSubfolder(JobFolderNode parent, string? name, out JobFolderNode? folder)
    {
        ArgumentNullException.ThrowIfNull(parent);

        var validation = ValidateName(name);
        if (!validation.Accepted)
        {
            folder = null;
            return validation;
        }

        folder = InsertSubfolder(parent, name!);
        return validation;
    }

    /// <summary>Renames a node in place. Children and position are unchanged.</summary>
    /// <param name="node">Node to rename. Must not be null.</param>
    /// <param name="name">New name.</param>
    public static FolderNameValidation Rename(JobFolderNode node, string? name)
    {
        ArgumentNullException.ThrowIfNull(node);

        var validation = ValidateName(name);
        if (!validation.Accepted)
        {
            return validation;
        }

        // The name is stored untrimmed, the same as on add.
        node.Name = name!;
        return validation;
    }

    private static JobFolderNode InsertFolder(IList<JobFolderNode> root, JobFolderNode? selected, string name)
    {
        var node = new JobFolderNode { Name = name };
        // A selection that is not found in the tree falls back to the top level, so the new folder
        // is still placed rather than lost.
        var owner = selected is null ? root : ParentList(root, selected) ?? root;
        // An anchor missing from its list gives IndexOf -1, so this becomes 0 and inserts at the
        // front; the range check below only covers indexes past the end.
        var index = selected is null ? owner.Count : owner.IndexOf(selected) + 1;

        if (index < 0 || index > owner.Count)
        {
            index = owner.Count;
        }

        owner.Insert(index, node);
        return node;
    }

    private static JobFolderNode InsertSubfolder(JobFolderNode parent, string name)
    {
        var node = new JobFolderNode { Name = name };
        parent.Children.Add(node);
        return node;
    }

    /// <summary>Removes a node together with its children.</summary>
    /// <param name="root">Mutable root collection. Must not be null.</param>
    /// <param name="node">Node to delete.</param>
    public static bool Delete(IList<JobFolderNode> root, JobFolderNode node)
    {
        // Returns false when the node is not in the tree; its children go with it because they
        // hang off the node.
        var parentList = ParentList(root, node);
        return parentList is not null && parentList.Remove(node);
    }

    /// <summary>Moves a node one slot earlier among its siblings. No-op if it is already first.</summary>
    public static bool MoveUp(IList<JobFolderNode> root, JobFolderNode node) => Move(root, node, -1);

    /// <summary>Moves a node one slot later among its siblings. No-op if it is already last.</summary>
    public static bool MoveDown(IList<JobFolderNode> root, JobFolderNode node) => Move(root, node, 1);

    /// <summary>Shifts a node by delta slots among its siblings. Out-of-range moves are no-ops.</summary>
    public static bool Move(IList<JobFolderNode> root, JobFolderNode node, int delta)
    {
        if (delta == 0)
        {
            return false;
        }

        // The move happens only within the node's own sibling list, never across levels.
        var parentList = ParentList(root, node);
        if (parentList is null)
        {
            return false;
        }

        var from = parentList.IndexOf(node);
        var to = from + delta;

        // A move past either end does nothing and returns false, rather than clamping to the first
        // or last slot.
        if (from < 0 || to < 0 || to >= parentList.Count)
        {
            return false;
        }

        parentList.RemoveAt(from);
        parentList.Insert(to, node);
        return true;
    }

    /// <summary>
    /// Moves a node under newParent, or to the top level when newParent is null. The node and its
    /// children move as one unit. Nothing is done when that would put a folder inside itself, or
    /// when the node is already where it would go.
    /// </summary>
    /// <param name="root">Mutable root collection. Must not be null.</param>
    /// <param name="node">Node to move. Must not be null.</param>
    /// <param name="newParent">New parent, or null for the top level.</param>
    public static bool Reparent(IList<JobFolderNode> root, JobFolderNode node, JobFolderNode? newParent)
    {
        // Checked before anything is removed, so a refused move leaves the tree as it was.
        if (newParent is not null && (ReferenceEquals(node, newParent) || IsUnder(node, newParent)))
        {
            return false;
        }

        var from = ParentList(root, node);
        if (from is null)
        {
            return false;
        }

        var to = newParent is null ? root : newParent.Children;
        // Same list means the order is left alone; true is returned even though nothing moved.
        if (ReferenceEquals(from, to))
        {
            // It is already among its own siblings. Dropping it there should be quiet, not an error.
            return true;
        }

        // Remove before Add, so the node is never in two lists at once and ParentList cannot find
        // it in the wrong place.
        from.Remove(node);
        to.Add(node);
        return true;
    }

    /// <summary>
    /// Puts a node immediately before or after another node, at whatever level that node is on.
    /// Used when a drop lands on the edge of a row, which means "alongside this folder" rather
    /// than "inside it".
    /// </summary>
    public static bool MoveBeside(IList<JobFolderNode> root, JobFolderNode node, JobFolderNode sibling, bool after)
    {
        // Dropping a folder beside one of its own descendants would detach it from the tree, so
        // that is refused along with dropping it beside itself.
        if (ReferenceEquals(node, sibling) || IsUnder(node, sibling))
        {
            return false;
        }

        var fromList = ParentList(root, node);
        var toList = ParentList(root, sibling);
        if (fromList is null || toList is null)
        {
            return false;
        }

        var to = toList.IndexOf(sibling);
        if (to < 0)
        {
            return false;
        }

        // Read before the removal, because once the node is gone its old index is lost.
        var from = fromList.IndexOf(node);
        fromList.Remove(node);

        // Removing the node first shifts everything after it down by one. That only matters when
        // both are in the same list and the node came from above, because then the insertion
        // point we worked out needs to move up to match.
        if (ReferenceEquals(fromList, toList) && from >= 0 && from < to)
        {
            // For example, moving index 1 to before index 4 in the same list: after removal the
            // sibling is at 3, so the node goes in at 3.
            to--;
        }

        var index = after ? to + 1 : to;
        // These clamps keep Insert in range, whatever the index works out to.
        if (index < 0)
        {
            index = 0;
        }

        if (index > toList.Count)
        {
            index = toList.Count;
        }

        toList.Insert(index, node);
        return true;
    }

    /// <summary>Applies a drop that has already been decided. Routes to MoveBeside vs Reparent depending on zone.</summary>
    /// <param name="root">Mutable root collection. Must not be null.</param>
    /// <param name="source">Dragged node.</param>
    /// <param name="target">Drop target, or null for the library root.</param>
    /// <param name="zone">Hit zone from DropZone.</param>
    public static bool ApplyDrop(IList<JobFolderNode> root, JobFolderNode source, JobFolderNode? target, FolderDropZone zone)
    {
        // A drop on empty space moves the node to the top level, whatever the zone says.
        if (target is null)
        {
            return Reparent(root, source, null);
        }

        return zone switch
        {
            FolderDropZone.Before => MoveBeside(root, source, target, after: false),
            FolderDropZone.After => MoveBeside(root, source, target, after: true),
            _ => Reparent(root, source, target)
        };
    }

    /// <summary>
    /// Which part of the row the pointer is over, as a share of the row height. The two bands at
    /// either end mean move alongside; the middle means put inside. A row has no height until it
    /// has been measured, in which case everything lands inside.
    /// </summary>
    /// <param name="y">Pointer height within the row.</param>
    /// <param name="height">Row height. Must be positive to resolve to a band.</param>
    public static FolderDropZone DropZone(double y, double height)
    {
        // NaN on either side lands inside, as does a zero or negative height; without this a zero
        // height would divide to infinity or NaN.
        if (height <= 0 || double.IsNaN(height) || double.IsNaN(y))
        {
            return FolderDropZone.Inside;
        }

        // With a 40 high row, y below 10 is Before, y above 30 is After, and 10 through 30 is
        // Inside. Ratios outside 0 to 1 fall into the end bands.
        var ratio = y / height;
        return ratio < 0.25
            ? FolderDropZone.Before
            : ratio > 0.75
                ? FolderDropZone.After
                : FolderDropZone.Inside;
    }

    /// <summary>Whether node sits anywhere under ancestor.</summary>
    public static bool IsUnder(JobFolderNode ancestor, JobFolderNode node)
    {
        foreach (var child in ancestor.Children)
        {
            if (ReferenceEquals(child, node) || IsUnder(child, node))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>The collection that directly contains node, or null if node is not in this tree.</summary>
    public static IList<JobFolderNode>? ParentList(IList<JobFolderNode> root, JobFolderNode node)
    {
        // Compared with Contains, so a node is found by its list's equality, and the first list
        // holding it wins.
        if (root.Contains(node))
        {
            return root;
        }

        foreach (var child in root)
        {
            var found = ParentList(child.Children, node);
            if (found is not null)
            {
                return found;
            }
        }

        return null;
    }

    private static JobFolderNode? CloneNamed(JobFolderNode? node)
    {
        // A blank node is dropped with all its children, even those that have names.
        if (node is null || string.IsNullOrWhiteSpace(node.Name))
        {
            return null;
        }

        var clone = new JobFolderNode { Name = node.Name };
        foreach (var child in node.Children)
        {
            var childClone = CloneNamed(child);
            if (childClone is not null)
            {
                clone.Children.Add(childClone);
            }
        }

        return clone;
    }
}

/// <summary>
/// Result of applying the template tree in JobFolderEditorViewModel.ApplyTemplateTree. The folder
/// dialog uses LoadedFromTemplate to update its template folder name and Message to show the status.
/// </summary>
public readonly record struct TemplateApplyResult(bool LoadedFromTemplate, string Message);

/// <summary>
/// Result of checking a name that has not been committed yet. The same rules run on the way in
/// and on the way out, as the GWC does, so a name cannot reach a Drive that would then refuse
/// it. Warning carries a leading or trailing space, which Google keeps but which nobody wants.
/// </summary>
public readonly record struct FolderNameValidation(bool Accepted, string? Warning, string? Error)
{
    public static FolderNameValidation Accept(string? warning = null) => new(true, warning, null);

    public static FolderNameValidation Reject(string error) => new(false, null, error);
}

/// <summary>
/// Result of applying a picked folder in JobFolderEditorViewModel.ApplyPickedFolder.
/// Message is the status to show after the pick, or null when it was cancelled.
/// </summary>
public readonly record struct FolderPickResult(bool Applied, string? Message)
{
    public static FolderPickResult Cancelled { get; } = new(false, null);
}
