/*
 * Code-behind for a user control; the constructor only loads the layout declared in XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Microsoft.Extensions.Hosting;
using DorriRio.Bids;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs;

public partial class CreateJobView: UserControl {
				public CreateJobView() {
								InitializeComponent();
				}
}
