/*
 * Holds one named row with a text value and a decimal amount for each of the FOB and install
 * sides.
 */
namespace Cards.Documents;

public class SummaryLine
{
    /// <summary>
    /// The constructor sets all five properties; each stays settable afterwards.
    /// </summary>
    public SummaryLine(string name, string fob, decimal fobamount, string install, decimal installamount)
    {
        this.Name = name;
        this.FobValue = fob;
        this.FobAmount = fobamount;
        this.InstallValue = install;
        this.InstallAmount = installamount;
    }
    public string Name { get; set; }
    public string FobValue { get; set; }
    public decimal FobAmount { get; set; }
    public string InstallValue { get; set; }
    public decimal InstallAmount { get; set; }
}
