/*
 * View-model contract joining identity, change notification, change tracking and a locator, around
 * a document swapped in through SetDocument.
 */
using Calteto.Documents;
using System.ComponentModel;

namespace Calteto.Repository
{
    public interface IDocumentVM : IDocumentBase, IHaveId, INotifyPropertyChanged, INotifyPropertyChanging, IDocumentChangeTracker, IHaveLocator
    {
        void SetDocument(IDocument doc);
        public IDocument Document { get; }   
    }
}
