namespace Calteto.Repository
{
    /// <summary>
    /// A stored document or sub-document: everything its users call stands on IDocumentBase.
    /// </summary>
    public interface IDocument : IDocumentBase
    {
    }

    /// <summary>
    /// A top-level document, saved on its own with company and creator metadata.
    /// </summary>
    public interface IMainDocument : IMainDocumentBase, IDocument
    {
    }
}
