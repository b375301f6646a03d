using System.Threading;
using System.Threading.Tasks;

namespace Cards.Services.Files;

/// <summary>Opens the single file or folder an attachment points at.</summary>
public interface IFileOpenService
{
    /// <summary>Whether this client can open a local path.</summary>
    bool CanOpenLocal { get; }

    /// <summary>Opens the file or folder the server stored for an attachment.</summary>
    Task<FileOpenResult> OpenAsync(string path, CancellationToken ct = default);

    /// <summary>Opens a FOLDER attachment's target.</summary>
    Task<FileOpenResult> OpenFolderAsync(string path, CancellationToken ct = default);

    /// <summary>Opens the file or folder described by <paramref name="request"/>.</summary>
    Task<FileOpenResult> OpenAsync(FileOpenRequest request, CancellationToken ct = default);
}
