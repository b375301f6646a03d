/*
 * A work order of workorderitem lines that can be glued, with a vender link.
 */
using Calteto.Repository;
namespace Cards.Documents
{
    public interface IWorkOrder : IItemOrderBase<workorderitem>, IGlueable, IGlueTarget
    {
        businessLink vender { get; set; }
    }
}
