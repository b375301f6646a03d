/*
 * Checks the manager save and edit-rights helpers against a locator built on a fake save service.
 * ActiveData is registered as a singleton, so the test and the helpers see the same current user.
 * User builds an active user holding Role claims at given levels. Setting a user or a permission
 * override on ActiveData changes what the CanEdit checks answer.
 */
using Calteto.Repository;
using Cards.Documents;
using Cards.Services;
using DorriRio.Tests.Repository;
using Dorririo.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace DorriRio.Tests.UI;

public class ManagerSaveLogicTests
{
    /// <summary>
    /// Records every document the repository saves, so a test can look one up by id.
    /// </summary>
    private readonly RepositoryTests.FakeSaveService _saves = new();
    private readonly ILocator _locator;
    private readonly ActiveData _active;

    public ManagerSaveLogicTests()
    {
        _locator = RepositoryTests.NewLocator(_saves, services => services.AddSingleton<ActiveData>());
        _active = _locator.Current.GetRequiredService<ActiveData>();
    }

    /// <summary>
    /// Each (role, level) pair becomes a Claim named Role, and the id and active flag are fixed.
    /// </summary>
    private static user User(params (string role, string level)[] roles)
    {
        var u = new user { Id = "user~1", IsActive = true };
        foreach (var (role, level) in roles)
            u.Claims.Add(new Claim { Name = "Role", Value = role, Level = level });
        return u;
    }

    [Fact]
    public async Task A_manager_save_writes_every_pending_change_of_the_repository()
    {
        _active.SetUser(new user { Id = "user~9", IsActive = true, UserType = UserType.ADMIN });
        var repository = _locator.Repository();
        var pin = new jobPin { jobId = "job~1", userId = "user~9" };
        pin.SetNewId();
        // StoreNew only queues the pin as a pending change. SaveRepositoryAsync must write it and
        // leave the repository with no changes.
        repository.StoreNew(pin);

        await ManagerSaveLogic.SaveRepositoryAsync(repository);

        Assert.Contains(_saves.Saved, saved => ((jobPin)saved).Id == pin.Id);
        Assert.False(repository.HasChanges());
    }

    [Fact]
    public void A_kind_is_edited_only_by_the_effective_user_holding_its_edit_role()
    {
        // With no user set, no kind is editable.
        Assert.False(ManagerSaveLogic.CanEditJobs(_locator));

        _active.SetUser(User((RoleTypes.Jobs, "Modify")));
        Assert.True(ManagerSaveLogic.CanEditJobs(_locator));
        // Tasks follow the role marked on TaskItem, which is Jobs.
        Assert.True(ManagerSaveLogic.CanEditTasks(_locator));
        Assert.False(ManagerSaveLogic.CanEditBids(_locator));
        Assert.False(ManagerSaveLogic.CanEditReports(_locator));

        // A Read level on Jobs is not enough to edit, while Modify is.
        _active.SetUser(User((RoleTypes.Jobs, "Read")));
        Assert.False(ManagerSaveLogic.CanEditJobs(_locator));

        // Viewing as another user applies that user's rights, not the signed-in one's.
        _active.SetUser(new user { Id = "user~2", IsActive = true, UserType = UserType.ADMIN });
        // An ADMIN user type can edit reports without any role claims.
        Assert.True(ManagerSaveLogic.CanEditReports(_locator));
        // Once the override with Bids Modify is set, its rights apply: bids become editable and
        // jobs do not, even though the signed-in user is an admin.
        _active.SetPermissionOverride(User((RoleTypes.Bids, "Modify")));
        Assert.True(ManagerSaveLogic.CanEditBids(_locator));
        Assert.False(ManagerSaveLogic.CanEditJobs(_locator));
    }
}
