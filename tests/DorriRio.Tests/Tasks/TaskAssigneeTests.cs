using Dorririo.Api;
using Cards.Services;
using DorriRio.Tests.Services;

namespace DorriRio.Tests.Tasks;

/// <summary>
/// The users a task screen offers to assign (TaskManagerViewModelBase.LoadUsersAsync), against the API
/// replacement.
/// </summary>
[Collection(ApiTests.Collection)]
public class TaskAssigneeTests(LiveApi api) : SignedInServicesTests(api), IClassFixture<LiveApi>
{
    [Fact]
    public async Task A_fresh_session_has_no_users_until_the_task_screen_ensures_them_loaded()
    {
        var users = Get<IUserLinkService>();
        Assert.Null(users.Links);

        await users.EnsureUsersLoaded();

        Assert.Contains(users.Links, link => link.Id == TestSignIn.UserId);
    }
}
