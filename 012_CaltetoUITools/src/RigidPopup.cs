using System.Windows.Controls.Primitives;

namespace Calteto.UI.Tools;

/// <summary>
/// A popup that stays open when the user clicks elsewhere; it closes through IsOpen (PopupContent's close button).
/// </summary>
public class RigidPopup : Popup
{
    public RigidPopup()
    {
        StaysOpen = true;
        AllowsTransparency = true;
    }
}
