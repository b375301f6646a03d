/*
 * Code-behind for a user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Microsoft.Extensions.Hosting;
using DorriRio.Bids;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs {
				public partial class AutoJobLaborView : UserControl {
								public AutoJobLaborView() {
												this.InitializeComponent();
								}
				}
}
