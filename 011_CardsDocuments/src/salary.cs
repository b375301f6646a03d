/*
 * Holds a salary amount, the date it changed on and a job code, each set through the
 * sub-document's Set helper.
 */
using Calteto.Documents;

namespace Cards.Documents;

public class salary : SubDocument
{
    decimal amount; DateTime changedOn; string jobCode;

    public decimal Amount { get => amount; set => Set(ref amount, value); }
    public DateTime ChangedOn { get => changedOn; set => Set(ref changedOn, value); }
    public string JobCode { get => jobCode; set => Set(ref jobCode, value); }
}
