/*
 * Names which part of a combo box a binding targets: value, item or text.
 */
namespace DorriRio.Controls
{
    public enum ComboBoxBinding
    {
        SelectedValue,
        SelectedItem,
        Text
    }
}
