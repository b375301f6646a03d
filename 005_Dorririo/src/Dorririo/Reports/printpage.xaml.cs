/*
 * Page used for printing, with header and footer slots and a body that lines are appended to or
 * removed from the end of.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorriRio.Reports
{
    public partial class PrintPage : Page
    {
        public PrintPage()
        {
            InitializeComponent();
        }

        public void SetHeader(FrameworkElement header)
        {
            Header.Content = header;
        }
        public void SetFooter(FrameworkElement footer)
        {
            Footer.Content = footer;
        }
        public void AddLine(FrameworkElement line)
        {
            Body.Children.Add(line);
        }
        public void RemoveLastLine()
        {
            // Needs at least one line in Body; when it is empty the index is -1 and RemoveAt
            // throws.
            Body.Children.RemoveAt(Body.Children.Count - 1);
        }
    }
}
