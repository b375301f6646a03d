/*
 * Exposes a read-only array of search words for an implementer to supply.
 */
namespace Cards.Documents
{
    public interface ISearchWords
    {
        public string[] SearchWords { get; }
    }
}
