namespace Cards.Services.Files;

/// <summary>
/// The few filesystem probes needed to open a local path.
/// </summary>
public interface ILocalFileSystem
{
    /// <summary>Whether <paramref name="path"/> exists as a file.</summary>
    bool FileExists(string path);

    /// <summary>Whether <paramref name="path"/> exists as a directory.</summary>
    bool DirectoryExists(string path);
}
