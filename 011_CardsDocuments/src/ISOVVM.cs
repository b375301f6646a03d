/*
 * Gives an ISOV view model a DocumentSet of ISOVVM entries through SOVs.
 */
using Calteto.Repository;
namespace Cards.Documents
{
    public interface ISOVVM : IDocumentVM, ISOV
    {
        public DocumentSet<ISOVVM> SOVs { get; }
    }

}
