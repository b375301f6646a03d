/*
 * One worker classification on a labor rate sheet: a name, an hourly base rate and a pension
 * factor. The pension factor defaults to 1.0 and scales the field pension amount.
 */
namespace Cards.Documents;

using Calteto.Documents;

public class LaborRateClassification : SubDocument
{
    private string _name = string.Empty;
    private decimal _baseRate;
    private decimal _pensionFactor = 1.0m;

    public string Name
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public decimal BaseRate
    {
        get => _baseRate;
        set => Set(ref _baseRate, value);
    }

    public decimal PensionFactor
    {
        get => _pensionFactor;
        set => Set(ref _pensionFactor, value);
    }
}
