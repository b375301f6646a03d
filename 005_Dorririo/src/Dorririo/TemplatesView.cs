/*
 * Code-behind for the templates view that passes rate add and remove events from its controls on
 * to the TemplatesViewModel held in DataContext; when DataContext is null or of another type, both
 * handlers do nothing.
 */
using Cards.Documents;
using Cards.Documents.Extensions;
using DorriRio.Payroll;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace DorriRio
{
    public partial class TemplatesView : UserControl
    {
        public TemplatesView()
        {
            InitializeComponent();
        }

        private void AddRates_Click(object sender, AddEventArgs e)
        {
            var context = this.DataContext as TemplatesViewModel;
            if (context != null)
            {
                context.AddJobcodeRate(e.Item);
            }
        }

        private void RemoveRates_Click(object sender, RemoveEventArgs e)
        {
            var context = this.DataContext as TemplatesViewModel;
            if (context != null)
            {
                // e.Item is the job code and e.Items the selected rates; the view model drops
                // entries that are not rates.
                context.RemoveCodeRate(e.Item, e.Items);
            }
        }
    }
}
