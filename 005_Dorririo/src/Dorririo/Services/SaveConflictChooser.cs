/*
 * Lets the user settle a save conflict field by field in a modal dialog. Choose moves the work
 * onto the UI thread, and Ask builds one row per conflict around a checkbox keyed by the
 * conflict's Path. It returns a map from each Path to true when the local value is to be kept.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Cards.Services;

namespace DorriRio.Services
{
    /// <summary>
    /// Shows the fields another user changed while this one edited them: one row per field with
    /// both values and a "Keep mine" box. OK returns the choices; closing the window replaces every
    /// field with the server's value.
    /// </summary>
    public class SaveConflictChooser : ISaveConflictChooser
    {
        public async Task<IReadOnlyDictionary<string, bool>> Choose(IReadOnlyList<DocumentFieldConflict> conflicts)
        {
            // InvokeAsync runs Ask on the application's dispatcher, so Choose can be awaited from
            // any thread while the window is built and shown on the UI thread.
            return await Application.Current.Dispatcher.InvokeAsync(() => Ask(conflicts));
        }

        private static IReadOnlyDictionary<string, bool> Ask(IReadOnlyList<DocumentFieldConflict> conflicts)
        {
            // Every box starts checked, so OK with no changes keeps all local values. Paths must
            // be distinct, because ToDictionary throws on a repeated key.
            var boxes = conflicts.ToDictionary(c => c.Path, _ => new CheckBox { Content = "Keep mine", IsChecked = true });
            var rows = new StackPanel { Margin = new Thickness(12) };
            rows.Children.Add(new TextBlock { Text = "Someone else saved changes to these fields. Choose what to keep.", Margin = new Thickness(0, 0, 0, 8) });
            foreach (var conflict in conflicts)
            {
                var row = new StackPanel { Margin = new Thickness(0, 4, 0, 4) };
                row.Children.Add(new TextBlock { Text = conflict.Path, FontWeight = FontWeights.SemiBold });
                row.Children.Add(new TextBlock { Text = "Mine: " + conflict.MineText });
                row.Children.Add(new TextBlock { Text = "Theirs: " + conflict.TheirsText });
                row.Children.Add(boxes[conflict.Path]);
                rows.Children.Add(row);
            }

            var window = new Window
            {
                Title = "Save conflict",
                Width = 520,
                SizeToContent = SizeToContent.Height,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = Application.Current.MainWindow
            };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right };
            // Setting DialogResult closes the modal window and makes ShowDialog return true; it is
            // the only way to get a confirmed result.
            ok.Click += (_, _) => window.DialogResult = true;
            rows.Children.Add(ok);
            // The scroll viewer caps the dialog at 600 pixels, while SizeToContent fits the height
            // to fewer rows.
            window.Content = new ScrollViewer { Content = rows, MaxHeight = 600 };

            var confirmed = window.ShowDialog() == true;
            // Without OK every path maps to false, whatever its box shows. With OK, a box left
            // checked gives true and an unchecked one gives false.
            return boxes.ToDictionary(b => b.Key, b => confirmed && b.Value.IsChecked == true);
        }
    }
}
