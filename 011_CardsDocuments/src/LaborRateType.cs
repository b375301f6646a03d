/*
 * Labor rate types Regular, Overtime, DoubleTime and Night, valued 0 to 3.
 */
namespace Cards.Documents
{
    public enum LaborRateType
    {
        Regular,
        Overtime,
        DoubleTime,
        Night
    }
}
