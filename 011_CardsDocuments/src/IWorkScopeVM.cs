/*
 * A work scope view model with attachments that adds a read-only DisplayNumber.
 */
using Calteto.Repository;
using NodaTime;
namespace Cards.Documents
{
    public interface IWorkScopeVM : IDocumentVM, IWorkScope, IHaveAttachmentsVM
    {
        public string DisplayNumber { get; }
    }
}
