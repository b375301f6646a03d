/*
 * Contract for a view model that exposes an IDocument as its SelectorDocument.
 */
namespace DorriRio
{
    using Calteto.Repository;

    public interface ISelectorDocumentViewModel
    {
        IDocument SelectorDocument { get; }
    }
}
