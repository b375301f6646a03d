/*
 * Document linked to a parent document through a named property, optionally watched.
 */
namespace Calteto.Repository
{
    public interface ISubDocument : IDocument
    {
        IDocument GetParentDoc();
        void SetParentDoc(IDocument parent, string property, string? watch = null);
        ParentInfo ParentInfo { get; }
    }
}
