/*
 * Top-level document contract: identity, change notification and change tracking, plus string
 * fields for company, creator name and id, self-link and resource id.
 */
using Calteto.Documents;
using System.ComponentModel;

namespace Calteto.Repository
{
    public interface IMainDocumentBase : IDocumentBase, IHaveId, INotifyPropertyChanged, INotifyPropertyChanging, IDocumentChangeTracker
    {
        string CompanyId { get; set; }
        string createdBy { get; set; }
        string createdById { get; set; }
        string SelfLink { get; set; }
        string ResourceId { get; set; }
    }
}
