/*
 * Work order service that delegates new work-order creation to IFunctionService and keeps the
 * stored NextWONumber document in step with the highest existing work order number.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using System.Threading.Tasks;


namespace Cards.Services;

public class WorkOrderService : OrderServiceBase<workorder>
{
    IFunctionService _funcs;

    public WorkOrderService(IFunctionService funcs, ITokenProviderFactory factory, SearchService search, ILocator loc) : base(factory, loc, search)
    {
        _funcs = funcs;
    }

    public async Task<workorder> NewWorkOrder()
    {
        return await _funcs.GetNewWorkOrder();
    }

    /// <summary>
    /// Reads the single highest-numbered work order, then writes its number into the first
    /// NextWONumber document, creating one with a new id if none exists. With no work orders,
    /// nothing is saved.
    /// </summary>
    public async Task SetNextWONumber()
    {
        // Get the highest number
        var docs = await Execute(Query().OrderByDescending(p => p.number).Take(1));
        var po = docs.FirstOrDefault();
        if (po != null)
        {
            var np = (await Execute(Query<NextWONumber>())).FirstOrDefault();
            if (np != null)
            {
                np.number = po.number;
                await SaveDocument(np);
            }
            else
            {
                np = new NextWONumber();
                np.SetNewId();
                np.number = po.number;
                await SaveDocument(np);
            }
        }
    }

    public async Task<IEnumerable<workorder>> LoadPO(long ponum)
    {
        // This filters by a field named in a string rather than by an expression.
        return await Execute(Query().Add( "number", ponum ));
    }
}
