/*
 * Part states CUT, MADE, ATTACHED, PULLED and HOLD, valued 0 to 4.
 */
namespace Cards.Documents
{
    public enum PartStatus
    {
        CUT, MADE, ATTACHED, PULLED, HOLD
    }
}
