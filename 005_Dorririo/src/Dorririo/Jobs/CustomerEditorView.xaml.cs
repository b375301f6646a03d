/*
 * Code-behind for a user control that loads its XAML and keeps a list of property names, docType
 * and Id, marked as hidden.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Cards.Documents;
using Microsoft.Extensions.Hosting;

namespace DorriRio.Jobs;

public partial class CustomerEditorView : UserControl {
				private ObservableCollection<string> _hideProps;

				public CustomerEditorView() {
								InitializeComponent();
								_hideProps = [];

								InitHidden();
				}

				void InitHidden() {
								_hideProps.Add("docType");
								_hideProps.Add("Id");
				}
}
