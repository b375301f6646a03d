namespace Cards.Services.Files;

/// <summary>Shows the user the result of opening an attachment.</summary>
public interface IFileOpenNotifier
{
    /// <summary>Shows <paramref name="result"/>.</summary>
    void Show(FileOpenResult result);
}
