/*
 * Builds paged queries over welder qualifications, adding a name filter when one is given.
 */
using System;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using DynamicData;
using Calteto.Repository;
using Calteto.Tools;
using Calteto.Documents;

namespace Cards.Services;

public class WelderQualificationService( ITokenProviderFactory factory, ILocator loc ) : QueryService<WelderQualification>(factory, loc)
{

    public PagedQuery<WelderQualification> PagedQuery(string filter, int limit = 20)
    {
        var q = Query(limit);

        // With an empty filter the query is left unfiltered. Otherwise Name must contain the
        // lower-cased filter.
        if (filter.NotEmpty())
        {
            var lc = filter.ToLower();
            q = q.Add(p => p.Name.Contains(lc));
        }

        return new PagedQuery<WelderQualification>(q);
    }
}
