/*
 * Declares a takeoff item with an id, a repository, and a document set of takeoffs of the same
 * interface type.
 */
using Cards.Documents;
using Cards.Micro;
using Cards.Tools;


using System.Dynamic;

using Telerik.Windows.Documents.Commands;

using Calteto;
using Calteto.Repository;
using Calteto.Tools;

namespace DorriRio.Jobs.ViewModels
{
    public interface IDynamicTakeoff
    {
        string Id { get; }
        DocumentSet<IDynamicTakeoff> Takeoff { get; }
        IRepository Repository { get; }

    }
}
