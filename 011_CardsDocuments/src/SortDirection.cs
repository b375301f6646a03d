/*
 * Sort order, Ascending = 0 or Descending = 1.
 */
namespace Cards.Documents
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}
