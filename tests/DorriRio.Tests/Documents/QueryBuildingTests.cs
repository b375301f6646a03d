/*
 * Checks how a filter becomes a query. A LINQ predicate over a document type is turned into a list
 * of property, operator and value entries, which the builder turns into query text in which every
 * literal is a named parameter. Every query starts with conditions on the company and the document
 * type. Parameter names are the property name plus a running counter starting at 1, and the
 * grouping of the predicate is kept as parentheses. The same entries can also test documents in
 * memory.
 */
using System.Linq.Expressions;
using Cards.Builder;
using Calteto.Repository;
using Cards.Documents;
using Cards.Documents.QueryBuilder;
using Cards.Services;

namespace DorriRio.Tests.Documents;

public class QueryBuildingTests
{
    [Fact]
    public void A_linq_filter_becomes_a_parameterised_query_for_the_company_and_document_type()
    {
        Expression<Func<job, bool>> filter = j => j.number == "2601" && j.ContractAmount > 1000m && (j.name.Contains("Mall") || j.County == "Kern");

        // The company id given to the builder becomes @cid, and the lambda's document type name
        // becomes @doctype.
        var query = new DynamicQueryBuilder("Company~1").Build(filter.AsQuery());

        Assert.Equal("SELECT * FROM docs r WHERE r.CompanyId = @cid and r.docType = @doctype and ((( r.number = @number1 and r.ContractAmount > @ContractAmount2) and( CONTAINS(r.name, @name3, true) or r.County = @County4)))", query.QueryText);
        // Values are compared as strings here, so the decimal 1000m is checked as "1000".
        Assert.Equal(new Dictionary<string, string>
        {
            ["@cid"] = "Company~1", ["@doctype"] = "job", ["@number1"] = "2601",
            ["@ContractAmount2"] = "1000", ["@name3"] = "Mall", ["@County4"] = "Kern",
        }, query.parameters.ToDictionary(p => p.Key, p => p.Value.Value?.ToString()));
    }

    [Fact]
    public void Each_comparison_keeps_its_operator_and_value_type()
    {
        Expression<Func<job, bool>> filter = j => j.ContractAmount >= 5m || j.name != "x";

        // Entries without a property name are left out, so only the two comparisons remain.
        var values = filter.AsQuery().PropertiesAndValues.Where(v => v.PropertyName != null && v.PropertyName != "").ToList();

        Assert.Equal(new[] { "ContractAmount", "name" }, values.Select(v => v.PropertyName));
        Assert.Equal(new[] { OperationType.GreaterThanOrEqual, OperationType.NotEquals }, values.Select(v => v.OperationType));
        Assert.Equal(new[] { PropertyType.Number, PropertyType.String }, values.Select(v => v.PropertyType));
    }

    [Fact]
    public void A_bare_bool_member_is_a_condition_on_that_member()
    {
        // A bare bool member stands for the member being true, and a negated one for the member
        // being false.
        Expression<Func<job, bool>> filter = j => j.Void && !j.tNm;

        var values = filter.AsQuery().PropertiesAndValues.Where(v => v.PropertyType == PropertyType.Bool);

        // The values come back as the strings "True" and "False".
        Assert.Equal(new[] { ("Void", "True"), ("tNm", "False") }, values.Select(v => (v.PropertyName, v.Value as string)));
    }

    [Fact]
    public void Leaving_out_a_list_of_values_tests_the_document_value_against_the_list()
    {
        // The list becomes the parameter and the document's number is the value tested against it,
        // wrapped in NOT.
        var query = new DynamicQueryBuilder("Company~1").Build(new DynamicQueryParameters { DocType = "job" }.NotArrayContains(["2601", "2602"], "number"));

        Assert.EndsWith("( NOT ARRAY_CONTAINS(@number1, r.number))", query.QueryText);
    }

    [Fact]
    public void Conditions_on_linked_items_are_read_through_the_join_alias()
    {
        // Glue conditions are read through a join on r.Glue under the alias g: the Glue text
        // becomes a CONTAINS test on g.Description, and GlueId becomes an equality test on
        // g.LinkToId.
        var query = new DynamicQueryBuilder("Company~1").Build(
            new DynamicQueryParameters<TaskItem>().AddGlue(new TaskQueryParameters { Glue = "2601", GlueId = "job~1" }));

        Assert.Equal("SELECT VALUE(r) FROM docs r JOIN g IN r.Glue WHERE r.CompanyId = @cid and r.docType = @doctype and ( CONTAINS(g.Description, @Description1, true) and g.LinkToId = @LinkToId2)", query.QueryText);
        Assert.Equal("job~1", query.parameters["@LinkToId2"].Value);
    }

    [Fact]
    public void A_query_checked_against_documents_in_memory_keeps_its_parentheses()
    {
        GenericsService.RegisterDocumentNamespace("Cards.Documents", "Cards.Documents");
        Expression<Func<job, bool>> filter = j => j.number == "2601" && (j.name.Contains("mall") || j.County == "Kern");
        var query = filter.AsQuery();

        // The lower-case "mall" matches "Valley Mall", so the in-memory Contains ignores case.
        Assert.True(query.FilterPass(new job { number = "2601", name = "Valley Mall", County = "Fresno" }));
        Assert.True(query.FilterPass(new job { number = "2601", name = "School", County = "Kern" }));
        Assert.False(query.FilterPass(new job { number = "2601", name = "School", County = "Fresno" }));
        // The last case would pass if the grouping were lost as (number and name) or County, since
        // County matches; keeping the parentheses makes the failed number check decide.
        Assert.False(query.FilterPass(new job { number = "2602", name = "School", County = "Kern" }));
    }
}
