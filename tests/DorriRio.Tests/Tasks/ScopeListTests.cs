using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Services;

namespace DorriRio.Tests.Tasks;

/// <summary>
/// The desktop scope screens' lists (ScopeManagerViewModelBase and its scope tab) through
/// WorkScopeService, against the API replacement started in process.
/// </summary>
[Collection(ApiTests.Collection)]
public class ScopeListTests : IAsyncLifetime
{
    const string Secret = "scope-list-tests-secret";
    ApiSession _api = null!;
    ILocator _loc = null!;
    WorkScopeService _scopes = null!;

    public async Task InitializeAsync()
    {
        _api = await ApiSession.StartAsync(Secret);
        _loc = _api.Locator;
        _scopes = new WorkScopeService(_api.Tokens, _loc);
    }

    public async Task DisposeAsync() => await _api.DisposeAsync();

    async Task<WorkScope> Saved(string description, Action<WorkScope>? set = null)
    {
        var s = await _scopes.GetNewScope();
        s.Description = description;
        set?.Invoke(s);
        await _scopes.SaveDocument(s);
        return s;
    }

    // The screens clear the parameters before their first search, which keeps open scopes only.
    static WorkScopeQueryParameters Parameters()
    {
        var p = new WorkScopeQueryParameters();
        p.ClearParameters();
        return p;
    }

    static List<string> Descriptions(IEnumerable<WorkScope> scopes) => scopes.Select(s => s.Description).OrderBy(d => d).ToList();

    [Fact]
    public async Task The_scope_manager_lists_open_scopes_and_new_ones_take_the_next_number()
    {
        var first = await Saved("Stairs");
        var second = await Saved("Rails");
        await Saved("Done", s => s.Completed = true);

        Assert.Equal(int.Parse(first.Number) + 1, int.Parse(second.Number));
        Assert.Equal(["Rails", "Stairs"], Descriptions(await _scopes.FindScope(Parameters())));
    }

    [Fact]
    public async Task A_scope_glued_to_a_job_is_found_from_the_job()
    {
        var jobs = new JobFunctionService(_api.Tokens, _loc);
        var j = await jobs.GetNewJob();
        await jobs.SaveDocument(j);
        await Saved("Canopy", s => s.GlueTo(j, _loc));
        await Saved("Unrelated");

        // The job's scope tab queries with the job's id as its glue id.
        var p = Parameters();
        p.GlueId = j.Id;

        Assert.Equal(["Canopy"], Descriptions(await _scopes.FindScope(p)));
    }
}
