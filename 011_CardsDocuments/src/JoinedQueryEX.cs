using System.Linq.Expressions;

namespace Cards.Documents;

public static class JoinedQueryEX
{
    /// <summary>
    /// Adds the conditions of a filter on a joined item, read through the join's alias (desig),
    /// e.g. "g" after <c>Add(p => p.Glue.Join("g"))</c>.
    /// </summary>
    public static DynamicQueryParameters Add<TJoin>(this DynamicQueryParameters p, string desig, Expression<Func<TJoin, bool>> exp)
    {
        var qp = new ExpressionParser().GetQueryParameters(exp);
        foreach (var value in qp.PropertiesAndValues)
            value.PropertyDesig = desig;
        p.AddRange(qp.PropertiesAndValues);
        return p;
    }
}
