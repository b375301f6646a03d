/*
 * Bundles material, size, length, quantity, document, sorting, notification and change-tracking
 * contracts into one interface, adding a long number and an optional heat number.
 */
using System.ComponentModel;
using Calteto.Repository;

namespace Cards.Documents.Docs.material;

public interface IJobMaterial :
    IMaterial,
    ISize,
    ILength,
    IQuan,
    IDataErrorActions,
    IDocument,
    ISortNumber,
    IJobString,
    INotifyPropertyChanged,
    INotifyPropertyChanging,
    IDocumentChangeTracker
{
    long number { get; set; }
    string? heatnumber { get; set; }
}
