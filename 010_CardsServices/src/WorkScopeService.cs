/*
 * Queries and creates work scopes, a synced document type grouped as WorkScopes with the company
 * id included. Each Find method builds one query, optionally restricts it to given ids,
 * non-private scopes or one creator, then applies the caller's parameters last. RenumberScopes
 * asks the server to renumber a job's scopes and returns those response items that convert to
 * IDocument.
 */
using System.Net.Http;
using System.Text.Json;
using Cards.Documents;
using Cards.Documents.Authorization;
using Calteto.Repository;
using Calteto.Tools;
using System.Threading.Tasks;

namespace Cards.Services;

public class WorkScopeService : SyncQueryService<WorkScope>
{
    readonly string NewScopeConnection = string.Concat(BaseURL, "NewScope");
    readonly string UpdatJobScopeNumberConnection = $"{BaseURL}UpdateJobScopeNumbers";
  

    public WorkScopeService(ITokenProviderFactory factory, ILocator loc) : base(factory, loc)
    { }

    public async Task<IEnumerable<IDocument>> RenumberScopes( job j )
    {
        // The job id is appended as a path segment, for example ending in UpdateJobScopeNumbers/42
        // for a job whose Id is 42.
        var url = UpdatJobScopeNumberConnection + "/" + j.Id;
        var docs = await GetJsonAsync(url);
        List<IDocument> scopes = new List<IDocument>();
        foreach (var item in docs)
        {
            // Items that GenericsService cannot turn into an IDocument are skipped, so the result
            // may hold fewer entries than the response.
            if (GenericsService.AsDocument(item) is IDocument d)
            {
                scopes.Add(d);
            }
        }
        return scopes;
    }

    public async Task<IEnumerable<WorkScope>> FindScope(WorkScopeQueryParameters parameters)
    {
        return await Execute(Query().AddParameters(parameters));
    }

    public async Task<IEnumerable<WorkScope>> FindScope(WorkScopeQueryParameters parameters, IEnumerable<string> ids)
    {
        // ArrayContains on the Id field limits results to the listed scopes before the caller's
        // parameters are added.
        return await Execute(Query().ArrayContains(ids, "Id").AddParameters(parameters));
    }

    public async Task<IEnumerable<WorkScope>> FindNonPrivateScope(WorkScopeQueryParameters parameters)
    {
        return await Execute(Query().Add(t => t.Private == false).AddParameters(parameters));
    }

    public async Task<IEnumerable<WorkScope>> FindNonPrivateScope(WorkScopeQueryParameters parameters, IEnumerable<string> ids)
    {
        // Combines both restrictions: only the listed ids, and only scopes whose Private flag is
        // false.
        return await Execute(Query().ArrayContains( ids, "Id").Add(t => t.Private == false).AddParameters(parameters));
    }

    public async Task<IEnumerable<WorkScope>> FindCreatedByScope(WorkScopeQueryParameters parameters, string createdbyId )
    {
        return await Execute(Query().Add( b => b.CreatedBy.Id == createdbyId).AddParameters(parameters));
    }

    public async Task<WorkScope> GetNewScope()
    {
        return await NewItem<WorkScope>(NewScopeConnection);
    }

    protected override GroupSync GetGroupSync()
    {
        return new GroupSync() { GroupName = "WorkScopes", IncludeCompanyId = true };
    }
}
