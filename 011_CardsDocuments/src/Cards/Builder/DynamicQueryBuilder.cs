/*
 * Builds a document query from dynamic parameters, starting from a select over docs aliased r and
 * always filtering by the company given at construction.
 */
using System;
using Cards.Documents;

namespace Cards.Builder;

public class DynamicQueryBuilder
{
    private string _companyId;
    private DateTime? _stamp;

    const string defaulquery = "SELECT * FROM docs r";

    public DynamicQueryBuilder(string companyId, DateTime? stamp = null)
    {
        _companyId = companyId;
        _stamp = stamp;
    }



    public bool Execute { get; set; }


    public IQueryDefBuilder Build(DynamicQueryParameters p)
    {
        var query = new QueryDefBuilder(defaulquery)
            .Select(p)
            .Joins(p)
            .Where_CompanyId(_companyId)
            .DocType(p)
            .Properties(p)
            .OrderBy(p)
            .Offset_Limit(p);

        // Execute reflects the most recent Build call.
        this.Execute = query.Execute;

        return query;
    }
}
