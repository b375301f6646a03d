/*
 * Hosts the company editor and labels its embedded rates view as the company's defaults.
 */
using System.Windows.Controls;

namespace DorriRio;

public partial class CompanyView : UserControl
{
    public CompanyView()
    {
        InitializeComponent();
        ratesView.txtRatesName.Text = "Default Company Rates";
    }
}
