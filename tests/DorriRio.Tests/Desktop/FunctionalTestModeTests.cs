using Cards.Documents;
using Cards.Services;

namespace DorriRio.Tests.Desktop;

/// <summary>
/// The desktop's offline start (--functional-test): the shell signs in the catalog's user, the
/// services answer from the fixed catalog, and a navigation directive opens a menu or page.
/// </summary>
public class FunctionalTestModeTests
{
    [Fact]
    public void The_catalog_signs_in_a_real_user_and_answers_queries_through_their_filters()
    {
        Assert.True(FunctionalTestCatalog.User().IsReal());

        // Equal ignores case; a filter the document fails leaves nothing.
        Assert.Single(FunctionalTestCatalog.Query<employee>(new DynamicQueryParameters<employee>().Add(nameof(employee.Department), "shop")));
        Assert.Empty(FunctionalTestCatalog.Query<employee>(new DynamicQueryParameters<employee>().Add(nameof(employee.Department), "FIELD")));

        // The time card takes the week the query asks for.
        var week = new DynamicQueryParameters<timecard>().Add(t => t.WeekEndingDate == 20261212);
        Assert.Equal(20261212, Assert.Single(FunctionalTestCatalog.Query<timecard>(week)).WeekEndingDate);

        // Types the catalog has no document for answer empty; only the company is there to get.
        Assert.Empty(FunctionalTestCatalog.Query<job>(null));
        Assert.NotNull(FunctionalTestCatalog.OfflineGet<Company>());
        Assert.Null(FunctionalTestCatalog.OfflineGet<job>());
    }

    [Fact]
    public void The_navigation_directive_comes_from_the_variable_before_the_argument()
    {
        Assert.Equal("ShowTaskManager", FunctionalTestNavigation.ParseTarget(null, ["app.exe", "--FUNCTIONAL-TEST-NAV=ShowTaskManager"]));
        Assert.Equal("jobs", FunctionalTestNavigation.ParseTarget("jobs", ["--functional-test-nav=ShowTaskManager"]));
        Assert.Null(FunctionalTestNavigation.ParseTarget(" ", ["--functional-test"]));
    }
}
