/*
 * Builds the child view-model set one level down the chain job, jobExtra, drawing, assembly, part.
 * The first GetTakeoff unwraps a view model to its document and repository and passes them to the
 * second. The second picks the child type by matching the document's type, takes those
 * TakeoffChildren and wraps each in the matching view model. Any other type, part included, gets
 * an empty set.
 */
using System.Reactive.Linq;
using Cards.Documents;
using DynamicData;
using DorriRio.Tasks;
using Calteto.Repository;

namespace DorriRio.Jobs.ViewModels;

public static class DynamicTakeoffExtensions
{
    public static DocumentSet<IDynamicTakeoff> GetTakeoff(this IDynamicTakeoff doc)
    {
        // A view model that is not an IDynamicVMBase<IJobItem> gets an empty set, and no lookup is
        // made.
        if (doc is IDynamicVMBase<IJobItem> vm)
        {
            return vm.Document.GetTakeoff(doc.Repository);
        }
        else
        {
            return DocumentSet<IDynamicTakeoff>.Empty();
        }
    }

    /// <summary>
    /// Example: a drawing document takes the drawing arm, so its assembly children come back as
    /// AssemblyVMs.
    /// </summary>
    public static DocumentSet<IDynamicTakeoff> GetTakeoff(this IJobItem doc, IRepository rep) =>
        doc switch
        {
            job j => j.TakeoffChildren<jobExtra>(rep.Locator).Transform<IDynamicTakeoff, IJobItem, string>(d => new JobExtraVM((jobExtra)d, rep)).DocumentSet(),
            jobExtra je => je.TakeoffChildren<drawing>(rep.Locator).Transform<IDynamicTakeoff, IJobItem, string>(d => new DrawingVM((drawing)d, rep)).DocumentSet(),
            drawing dr => dr.TakeoffChildren<assembly>(rep.Locator).Transform<IDynamicTakeoff, IJobItem, string>(a => new AssemblyVM((assembly)a, rep)).DocumentSet(),
            assembly ass => ass.TakeoffChildren<part>(rep.Locator).Transform<IDynamicTakeoff, IJobItem, string>(p => new PartVM((part)p, rep)).DocumentSet(),
            _ => DocumentSet<IDynamicTakeoff>.Empty(),
        };
}
