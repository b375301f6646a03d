namespace DorriRio;
// ReSharper disable once InconsistentNaming
public partial class AddTimecardView
{
    public AddTimecardView()
    {
        InitializeComponent();
    }
}
