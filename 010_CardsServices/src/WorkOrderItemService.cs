/*
 * Loads the items of one work order by number, ordered by sortNumber ascending.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using System.Threading.Tasks;

namespace Cards.Services;

public class WorkOrderItemService : QueryService<workorderitem>
{
    public WorkOrderItemService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
    { }

    public async Task<IEnumerable<workorderitem>> LoadWOItems( long num)
    {
        return await Execute(Query().Add(w => w.number, num).OrderBy(w=> w.sortNumber) );
    }
}
