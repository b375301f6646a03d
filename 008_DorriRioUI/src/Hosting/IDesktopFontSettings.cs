namespace Dorririo.UI.Hosting;

/// <summary>
/// Application-wide desktop font default, shared by the font-resize command and
/// every font control's baseline.
/// </summary>
public interface IDesktopFontSettings
{
    /// <summary>
    /// Shared baseline every font control starts from; read again after FontSizeChanged fires.
    /// </summary>
    double FontSize { get; }

    /// <summary>
    /// Raised after Step changes the default so font controls can rescale.
    /// </summary>
    event Action FontSizeChanged;

    /// <summary>Steps the default by <paramref name="notches"/> and returns the resulting size.</summary>
    double Step(int notches);
}
