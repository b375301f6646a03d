/*
 * Exposes a wrapped object; by default every property resolves to that same document.
 */
namespace Calteto.Repository
{
    public interface IDocumentWrapper
    {
        object GetDocument();

        object GetDocumentForProperty(string property)
        {
            return GetDocument();
        }
    }
}
