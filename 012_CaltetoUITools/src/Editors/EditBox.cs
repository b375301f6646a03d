using System.Windows.Controls;
using System.Windows.Input;

namespace Calteto.UI.Tools.Editors;

/// <summary>
/// The text editor of an EditControl. With AcceptsCtrlReturn, Ctrl+Enter inserts a line break (plain Enter is
/// left to the owner, which commits).
/// </summary>
public class EditBox : TextBox
{
    public bool AcceptsCtrlReturn { get; set; }

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
        if (AcceptsCtrlReturn && !AcceptsReturn && e.Key == Key.Return && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
        {
            var caret = CaretIndex;
            SelectedText = Environment.NewLine;
            CaretIndex = caret + Environment.NewLine.Length;
            SelectionLength = 0;
            e.Handled = true;
            return;
        }
        base.OnPreviewKeyDown(e);
    }
}
