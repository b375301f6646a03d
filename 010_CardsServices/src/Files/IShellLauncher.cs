namespace Cards.Services.Files;

/// <summary>
/// Opens a local file or folder, or a URL. Implemented per client.
/// </summary>
public interface IShellLauncher
{
    /// <summary>Opens <paramref name="path"/> with its associated application.</summary>
    void OpenFile(string path);

    /// <summary>Opens <paramref name="path"/> in the file manager.</summary>
    void OpenFolder(string path);

    /// <summary>Opens a URL in the default browser.</summary>
    void OpenUrl(string url);
}
