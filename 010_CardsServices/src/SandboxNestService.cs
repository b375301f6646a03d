/*
 * Builds paged queries over sandbox nests, ordered by timestamp with the newest first. A name
 * filter is added only when filter.NotEmpty() holds, using the lowercased text. The query is then
 * wrapped in a PagedQuery.
 */
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Services;
using Calteto.Tools;

namespace Cards.Services;

public class SandboxNestService : QueryService<SandboxNest>
{
    public SandboxNestService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
    {
    }
    public PagedQuery<SandboxNest> PagedQuery(string? filter = null, int qty = 20)
    {
        var Q = Query(qty).OrderByDescending("timestamp");
        if (filter.NotEmpty())
        {
            var s = filter.ToLower();
            // Names the field by the string "Name".
            Q = Q.Contains("Name", s);
        }
        return new PagedQuery<SandboxNest>(Q);
    }
}

public class SandboxNest2Service : QueryService<SandboxNest2>
{
    public SandboxNest2Service(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
    {
    }
    public PagedQuery<SandboxNest2> PagedQuery(string? filter = null, int qty = 20)
    {
        var Q = Query(qty).OrderByDescending("timestamp");
        if (filter.NotEmpty())
        {
            var s = filter.ToLower();
            // Unlike SandboxNestService, this names the field by an expression rather than by a
            // string.
            Q = Q.Contains(e => e.Name, s);
        }
        return new PagedQuery<SandboxNest2>(Q);
    }
}
