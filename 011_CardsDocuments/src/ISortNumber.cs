/*
 * Gives an item a double sortNumber, which can take fractional values.
 */
namespace Cards.Documents
{
    public interface ISortNumber
    {
        public double sortNumber { get; set; }
    }

}
