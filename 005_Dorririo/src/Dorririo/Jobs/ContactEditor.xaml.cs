/*
 * User control code-behind whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;
using Cards.Documents;
using Microsoft.Extensions.Hosting;

namespace DorriRio.Jobs;

public partial class ContactEditor: UserControl {
				public ContactEditor() {
								InitializeComponent();
				}
}
