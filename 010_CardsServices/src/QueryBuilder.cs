/*
 * Fluent extensions that each append one condition to a TQuery's Pairs list and return the same
 * query for chaining. A condition holds a field, an array of values, an equality kind (EQUAL or
 * CONTAINS) and an AND or OR operator. Single-value methods wrap their value in a one-item array.
 * Pairs must already be a list before the first call, because the methods add to it directly.
 */
namespace Cards.Services;

public static class QueryBuilder
{
    public static TQuery And(this TQuery q, string field, string value)
    {
        var pair = new QueryPair {
            Field = field,
            Value = new[] { value },
            Eq = QueryEqual.EQUAL,
            Op = QueryOperator.AND
        };
        q.Pairs.Add(pair);
        return q;
    }

    public static TQuery AndLike(this TQuery q, string field, string value)
    {
        var pair = new QueryPair {
            Field = field,
            Value = new[] { value },
            Eq = QueryEqual.EQUAL,
            Op = QueryOperator.AND
        };
        q.Pairs.Add(pair);
        return q;
    }

    /// <summary>
    /// The caller's array is stored by reference, so later changes to it show in the query.
    /// </summary>
    public static TQuery AndContains(this TQuery q, string field, string[] values)
    {
        var pair = new QueryPair {
            Field = field,
            Value = values,
            Eq = QueryEqual.CONTAINS,
            Op = QueryOperator.AND
        };
        q.Pairs.Add(pair);
        return q;
    }

    public static TQuery Or(this TQuery q, string field, string value)
    {
        var pair = new QueryPair {
            Field = field,
            Value = new[] { value },
            Eq = QueryEqual.EQUAL,
            Op = QueryOperator.OR
        };
        q.Pairs.Add(pair);
        return q;
    }

    public static TQuery OrContains(this TQuery q, string field, string[] values)
    {
        var pair = new QueryPair {
            Field = field,
            Value = values,
            Eq = QueryEqual.CONTAINS,
            Op = QueryOperator.OR
        };
        q.Pairs.Add(pair);
        return q;
    }
}

/// <summary>
/// Value is an array so single-value and multi-value conditions share one shape.
/// </summary>
public class QueryPair
{
    public string Field { get; set; }
    public string[] Value { get; set; }
    public QueryEqual Eq { get; set; }
    public QueryOperator Op { get; set; }
}

/// <summary>
/// Pairs keeps conditions in the order they were added.
/// </summary>
public class TQuery
{
    public List<QueryPair> Pairs { get; set; }
}
