using System;
using System.Collections.Generic;
using System.IO;

namespace Cards.Documents;

/// <summary>
/// Helpers for picking attachment files from disk.
/// </summary>
public static class AttachmentPick
{
    /// <summary>
    /// HRESULT for a cancelled Windows common dialog. Match it structurally,
    /// not by parsing exception messages.
    /// </summary>
    public const int CancelHResult = unchecked((int)0x800704C7);

    public const string PictureAndPdfFilter = "PDFs and pictures (*.pdf;*.png;*.jpg;*.jpeg)|*.pdf;*.png;*.jpg;*.jpeg";
    public const string PictureAndPdfAccept = ".pdf,.png,.jpg,.jpeg";

    /// <summary>True when the picker threw because the user cancelled (never a real failure).</summary>
    public static bool IsUserCancel(Exception ex)
    {
        // Walks the whole InnerException chain, so a cancel wrapped by the dialog host or a task
        // still counts as a cancel.
        for (Exception? e = ex; e is not null; e = e.InnerException)
        {
            if (e is OperationCanceledException)
                return true;

            // The HResult check catches cancels that surface as COMException or similar, which are
            // not OperationCanceledException.
            if (e.HResult == CancelHResult)
                return true;
        }

        return false;
    }

    /// <summary>
    /// The file a dialog actually selected, or null for a cancel.
    /// </summary>
    public static FileInfo? ChosenFile(bool? accepted, string? path)
    {
        // A null or false dialog result means no file was chosen; a blank path is treated the same
        // way, so callers only ever get a real FileInfo or null.
        if (accepted != true || string.IsNullOrWhiteSpace(path))
            return null;

        return new FileInfo(path);
    }

    /// <summary>
    /// True when the picker produced bytes and a type.
    /// </summary>
    public static bool HasPayload(AttachmentType? type, byte[]? data) =>
        type is not null && data is { Length: > 0 };

    /// <summary>
    /// Resolve an attachment kind from a file name or path. Null when it is not a PDF/PNG/JPG.
    /// </summary>
    public static AttachmentType? FileKind(string? pathOrName)
    {
        // Only the extension is checked, case-insensitively; file contents are never inspected. A
        // null or extensionless name yields an empty extension and so null.
        var ext = Path.GetExtension(pathOrName ?? string.Empty);
        if (ext.Equals(".pdf", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.PDF;
        if (ext.Equals(".png", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.PNG;
        if (ext.Equals(".jpg", StringComparison.OrdinalIgnoreCase) ||
            ext.Equals(".jpeg", StringComparison.OrdinalIgnoreCase))
            return AttachmentType.JPG;

        return null;
    }

    /// <summary>Build one attachment, or null when the bytes are missing or the type is unsupported.</summary>
    public static Attachment? TryCreate(string? name, byte[]? data)
    {
        // Empty arrays are rejected as well as null, so a zero-byte file is never attached.
        if (data is not { Length: > 0 })
            return null;

        if (FileKind(name) is not AttachmentType type)
            return null;

        return new Attachment
        {
            Description = name ?? string.Empty,
            AttachmentType = type,
            Data = data
        };
    }

    /// <summary>
    /// Build attachments from dropped file paths, skipping unsupported kinds.
    /// <paramref name="read"/> loads bytes for a path; null is skipped.
    /// </summary>
    public static List<Attachment> FromDroppedFiles(IEnumerable<string?>? paths, Func<string, byte[]?> read)
    {
        var list = new List<Attachment>();
        if (paths is null || read is null)
            return list;

        foreach (var path in paths)
        {
            if (string.IsNullOrWhiteSpace(path))
                continue;

            // Only the file name, not the full path, becomes the attachment description. The read
            // delegate may return null to skip a file.
            var attachment = TryCreate(Path.GetFileName(path), read(path));
            if (attachment is not null)
                list.Add(attachment);
        }

        return list;
    }

    /// <summary>Single message when the user picks or drops a file we cannot attach.</summary>
    public static string UnsupportedFileMessage(string? fileName)
    {
        // A whitespace name or a path ending in a separator leaves no file name, so both fall back
        // to the generic wording.
        var name = string.IsNullOrWhiteSpace(fileName) ? "That file" : Path.GetFileName(fileName.Trim());
        if (string.IsNullOrWhiteSpace(name))
            name = "That file";

        return $"{name} cannot be attached. Use a PDF, PNG, JPG, or JPEG.";
    }

    /// <summary>
    /// One message listing every dropped or picked path that is unsupported. Null when
    /// there is none or the list is empty.
    /// </summary>
    public static string? RejectedFilesMessage(IEnumerable<string?>? paths)
    {
        if (paths is null)
            return null;

        var rejected = new List<string>();
        foreach (var path in paths)
        {
            if (string.IsNullOrWhiteSpace(path))
                continue;

            if (FileKind(path) is not null)
                continue;

            var name = Path.GetFileName(path.Trim());
            if (string.IsNullOrWhiteSpace(name))
                name = "That file";

            // Duplicate names are listed once, compared case-insensitively, so "A.txt" and "a.TXT"
            // appear as one entry.
            if (!rejected.Exists(existing => existing.Equals(name, StringComparison.OrdinalIgnoreCase)))
                rejected.Add(name);
        }

        if (rejected.Count == 0)
            return null;

        // With one rejection the single-file wording is reused so both messages read the same.
        if (rejected.Count == 1)
            return UnsupportedFileMessage(rejected[0]);

        return string.Join(", ", rejected) + " cannot be attached. Use a PDF, PNG, JPG, or JPEG.";
    }
}
