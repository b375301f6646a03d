/*
 * Checks who may save or create a document: a user passes when it is active and holds a Role claim
 * for the document type's role at a high enough level, and an administrator passes without any
 * claims. Policies are looked up by the document type's name, and unknown names are refused.
 * Report views refuse everyone, administrators included. The constructor installs the error
 * service on every run, before any check is made.
 */
using Calteto.Services;
using Cards.Documents;
using DorriRio.Tests.Repository;

namespace DorriRio.Tests.Documents;

public class AuthorizationTests
{
    public AuthorizationTests()
    {
        // Denials are reported through the ambient error service.
        ErrorServiceFactory.Setup(RepositoryTests.NewLocator(new RepositoryTests.FakeSaveService()).Current);
    }

    /// <summary>
    /// Builds an active user with one Role claim for each (role, level) pair, so a test can mix
    /// roles and levels freely.
    /// </summary>
    static user User(params (string role, string level)[] roles)
    {
        var u = new user { Id = "user~1", IsActive = true };
        foreach (var (role, level) in roles)
            u.Claims.Add(new Claim { Name = "Role", Value = role, Level = level });
        return u;
    }

    [Fact]
    public async Task A_job_change_order_is_saved_only_by_an_active_user_who_may_edit_jobs()
    {
        var order = new jobChangeOrder();

        // Modify on the Jobs role is enough to save, while Read on the same role or Modify on a
        // different role is not.
        Assert.True(await User((RoleTypes.Jobs, "Modify")).SaveAuthorized(order));
        Assert.False(await User((RoleTypes.Jobs, "Read")).SaveAuthorized(order));
        Assert.False(await User((RoleTypes.Bids, "Modify")).SaveAuthorized(order));

        // Same claims as the passing user, so the only thing that turns the answer to false is the
        // inactive flag.
        var inactive = User((RoleTypes.Jobs, "Modify"));
        inactive.IsActive = false;
        Assert.False(await inactive.SaveAuthorized(order));

        // An administrator with no claims at all is still allowed.
        Assert.True(await new user { Id = "user~2", IsActive = true, UserType = UserType.ADMIN }.SaveAuthorized(order));
    }

    [Fact]
    public async Task Each_document_type_is_guarded_by_its_own_role()
    {
        // The policy is found by the document type's name, here "job", and it names the Jobs role.
        Assert.True(CardsAuthorization.TryGetFuncAuthorizedPolicy(nameof(job), out var jobPolicy));
        Assert.Equal(CardsAuthorization.Jobs, jobPolicy.Role);

        var buyer = User((CardsAuthorization.PurchaseOrders, "Modify"));
        Assert.True(await buyer.SaveAuthorized(nameof(purchaseorder)));
        Assert.False(await buyer.SaveAuthorized(nameof(job)));
        // A type name with no policy is refused rather than let through.
        Assert.False(await buyer.SaveAuthorized("NoSuchDocument"));
    }

    [Fact]
    public async Task Creating_needs_a_create_level_where_editing_does_not()
    {
        var editor = User((CardsAuthorization.Jobs, "Modify"));
        var creator = User((CardsAuthorization.Jobs, "Create/Modify"));

        // Modify lets a user save a job but not create one; the level "Create/Modify" is needed to
        // create.
        Assert.False(await editor.CreateAuthorized(nameof(job)));
        Assert.True(await creator.CreateAuthorized(nameof(job)));
        Assert.True(await editor.SaveAuthorized(nameof(job)));
    }

    [Fact]
    public async Task Report_views_are_never_saved_even_by_an_administrator()
    {
        var admin = new user { Id = "user~3", IsActive = true, UserType = UserType.ADMIN };

        // Labor is refused for both saving and creating even though the user is an administrator.
        Assert.False(await admin.SaveAuthorized(CardsAuthorization.Labor));
        Assert.False(await admin.CreateAuthorized(CardsAuthorization.Labor));
    }
}
