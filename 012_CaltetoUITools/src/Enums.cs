namespace Calteto.UI.Tools;

/// <summary>
/// Regular compares values as they are; AlphaNumeric compares text naturally, so "A2" comes before "A10".
/// </summary>
public enum SortType
{
    Regular,
    AlphaNumeric
}

/// <summary>
/// What the text of a combo editor writes back: the chosen value, the chosen item, or the typed text.
/// </summary>
public enum ComboBoxBinding
{
    SelectedValue,
    SelectedItem,
    Text
}

/// <summary>
/// How typed text matches list items.
/// </summary>
public enum TextSearchMode
{
    Contains,
    StartsWith
}

public enum AutoCompleteMode
{
    Suggest,
    Append,
    SuggestAppend
}

/// <summary>
/// The visual state of a BaseEditControl.
/// </summary>
public enum EditState
{
    Watermark,
    View,
    Edit
}

public enum BusyIndicatorType
{
    Flower,
    Bar
}

public enum Direction
{
    Top,
    Bottom,
    Left,
    Right
}
