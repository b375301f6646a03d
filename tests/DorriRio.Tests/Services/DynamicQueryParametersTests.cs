/*
 * Pins the fluent DynamicQueryParameters builder for TaskItem. Conditions are stored in call order
 * in PropertiesAndValues, and joins go into a separate Joins list. Serializing through the base
 * type keeps the property names and numeric enums the query is sent with.
 */
using System.Text.Json;
using Cards.Documents;

namespace DorriRio.Tests.Services;

public class DynamicQueryParametersTests
{
    [Fact]
    public void Conditions_keep_their_order_joins_go_apart_and_the_wire_shape_is_kept()
    {
        var q = new DynamicQueryParameters<TaskItem>()
            .Join("Glue", "g")
            .Add("Private", false)
            .OpenParenthesis()
            .IsNull("DueDate")
            .Or()
            .NotDefined("DueDate")
            .CloseParenthesis()
            .ArrayContains(["a~1", "a~2"], "Id")
            .OrderByDescending("number")
            .Take(5);
        // AddContains after the chain still appends, so Contains is last in the list, at index 7.
        q.AddContains("Name", "stair").Select("id", "Name");

        Assert.Equal(nameof(TaskItem), q.DocType);
        Assert.Equal(OperationType.Join, Assert.Single(q.Joins).OperationType);
        Assert.Equal(
            new[] { OperationType.Equals, OperationType.OpenParenthesis, OperationType.IsNull, OperationType.Or,
                    OperationType.NotDefined, OperationType.CloseParenthesis, OperationType.ArrayContains, OperationType.Contains },
            q.PropertiesAndValues.Select(p => p.OperationType));
        // Index 6 is the ArrayContains condition, which is marked as an array property.
        Assert.Equal(PropertyType.Array, q.PropertiesAndValues[6].PropertyType);

        // Names exactly as declared, enums as numbers, the service context not sent.
        var json = JsonDocument.Parse(JsonSerializer.Serialize<DynamicQueryParameters>(q)).RootElement;
        Assert.Equal(5, json.GetProperty("Take").GetInt32());
        // ReturnAllResults is true even though Take(5) is set.
        Assert.True(json.GetProperty("ReturnAllResults").GetBoolean());
        Assert.Equal((int)OperationType.IsNull, json.GetProperty("PropertiesAndValues")[2].GetProperty("OperationType").GetInt32());
        Assert.Equal(2, json.GetProperty("SelectProperties").GetArrayLength());
        Assert.False(json.TryGetProperty("Context", out _));
    }

    [Fact]
    public void A_condition_on_a_property_stored_under_another_json_name_is_kept()
    {
        var q = new DynamicQueryParameters<TaskItem>().Add(t => t.Id, "TaskItem~1");

        // The expression t => t.Id is recorded under the JSON name id, not the C# property name.
        Assert.Equal("id", Assert.Single(q.PropertiesAndValues).PropertyName);
    }
}
