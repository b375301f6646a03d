/*
 * Exposes a single read-only SearchFolderLocation string for an implementer to supply.
 */
namespace Cards.Documents
{
    public interface ISearchFolderLocation
    {
        public string SearchFolderLocation { get; }
    }
}
