namespace Calteto.UI.Tools.EditListView;

/// <summary>
/// Content of a row's children template that chooses to open in a popup rather than under the row.
/// </summary>
public interface IEditRowChildContent
{
    bool ShowAsPopup { get; }
}
