/*
 * Builds Cosmos DB SQL text on an IQueryDefBuilder through chained extension methods, each of
 * which appends to or rewrites QueryText and may register query parameters on the builder. A
 * caller starts from a default query containing "SELECT * FROM" and can then narrow the projection
 * with Select, open a WHERE, and add " and" conditions. It can also append JOINs, a parenthesised
 * group from PropertiesAndValues, ORDER BY and OFFSET/LIMIT. Every step appends to the end of the
 * same string, so the order of calls decides the order of clauses, and any step that appends "
 * and" needs a WHERE already in place. Filter items go through Add, which writes structural tokens
 * directly and sends conditions to AddPropertyValue or AddPropertyName.
 */
using Cards.Documents;
using Cards.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calteto.Tools;


namespace Cards.Builder
{
  public static class DynamicQueryBuilderEX
  {
    private static readonly List<OperationType> parameteroperation = new List<OperationType>() { OperationType.Equals, OperationType.NotEquals, OperationType.GreaterThan, OperationType.GreaterThanOrEqual, OperationType.LessThan, OperationType.LessThanOrEqual, OperationType.Contains, OperationType.ContainsCaseSensitive, OperationType.NotContains, OperationType.NotContainsCaseSensitive, OperationType.Between, OperationType.ArrayContains, OperationType.NotArrayContains, OperationType.StartsWith, OperationType.StartsWithCaseSensative, OperationType.EndsWith, OperationType.EndsWithCaseSensative };
    /// <summary>
    /// Counter read only by parametercounter; being static, it is shared by every caller in the
    /// process.
    /// </summary>
    private static int _counter = 1;

    /// <summary>
    /// Rewrites the default projection. With SelectProperties ["id", "name"], the text "SELECT *
    /// FROM" becomes "SELECT r.id, r.name FROM". With no listed properties but at least one join,
    /// it becomes "SELECT VALUE(r) FROM", so results are the root documents r. If QueryText does
    /// not contain that exact clause, Replace leaves the text unchanged.
    /// </summary>
    public static IQueryDefBuilder Select(this IQueryDefBuilder def, DynamicQueryParameters p)
    {
      string startClause = "SELECT * FROM";
      // Changes the selection to be only the listed properties
      if (p.SelectProperties.Any())
      {
        StringBuilder sb = new StringBuilder();

        // first suppresses the leading comma, so the list reads "r.a, r.b" rather than ", r.a,
        // r.b".
        bool first = true;
        foreach (string property in p.SelectProperties)
        {
          if (first) 
          {
            sb.Append($"r.{property}");
            first = false;
          }
          else
          {
            sb.Append($", r.{property}");
          }
        }
        string columns = sb.ToString();
        string newstart = "SELECT " + columns + " FROM";
        def.QueryText = def.QueryText.Replace(startClause, newstart);
      }
      else if (p.Joins.Any())
      {
        def.QueryText = def.QueryText.Replace(startClause, "SELECT VALUE(r) FROM");
      }
      return def;
    }

    /// <summary>
    /// Adds the document-type filter only when DocType is non-empty, binds it to the fixed
    /// parameter name "doctype", and marks the query for execution; the " and" it appends needs an
    /// earlier WHERE.
    /// </summary>
    public static IQueryDefBuilder DocType(this IQueryDefBuilder def, DynamicQueryParameters p)
    {
      if (p.DocType.NotEmpty())
      {
        def.And("docType", p.DocType, "doctype");
        def.Execute = true;
      }
      return def;
    }


    public static IQueryDefBuilder Where_CompanyId(this IQueryDefBuilder def, string? id)
    {
      if (id.NotEmpty())
      {
        def.Where("CompanyId", id, "cid");
      }
      return def;
    }

    /// <summary>
    /// Appends one ORDER BY covering every entry in list order; [(name, Ascending), (date,
    /// Descending)] yields " ORDER BY  r.name ASC, r.date DESC". Any direction other than Ascending
    /// is written as DESC.
    /// </summary>
    public static IQueryDefBuilder OrderBy(this IQueryDefBuilder def, DynamicQueryParameters p)
    {
      if (p.OrderBy.Any())
      {
        StringBuilder sb = new StringBuilder();
        string comma = "";
        foreach (OrderByProperty obp in p.OrderBy)
        {
          if (obp.sort == SortDirection.Ascending)
          {
            sb.Append($"{comma} r.{obp.property} ASC");
          }
          else
          {
            sb.Append($"{comma} r.{obp.property} DESC");
          }
          // From the second entry on, each term is prefixed with a comma.
          comma = ",";
        }
        def.QueryText += " ORDER BY " + sb.ToString() ;
      }
      return def;
    }

    /// <summary>
    /// Appends paging when either value is positive and always writes both; Skip 20 and Take 10
    /// give " OFFSET 20 LIMIT 10". It must run after OrderBy, because it appends to the end of the
    /// text.
    /// </summary>
    public static IQueryDefBuilder Offset_Limit(this IQueryDefBuilder def, DynamicQueryParameters p)
    {
      if (p.Skip > 0 || p.Take > 0) 
      {
        def.QueryText = $"{def.QueryText} OFFSET {p.Skip} LIMIT {p.Take}";
      }
      return def;
    }


    public static IQueryDefBuilder Properties(this IQueryDefBuilder def, DynamicQueryParameters p)
    {
      List<QueryPropertyValue> props = p.PropertiesAndValues;
      if (props != null && props.Count > 0)
      {
        QueryPropertyValue? prev = null;
        def.AddOpenParenthesis();
        foreach (var prop in props)
        {
          if (prop.IsAndable() && prev.IsAndablePrev())
          {
            def.AddAnd();
          }
          
          def.Add(prop);
          // prev drives the next item's implicit-and decision; it starts null, so the first item
          // never gets a leading " and".
          prev = prop;
        }
        def.AddCloseParenthesis();
        def.Execute = true;
      }
      return def;
    }

    /// <summary>
    /// Appends one JOIN for each entry of Joins in list order; each entry must have OperationType
    /// Join or AddJoin throws.
    /// </summary>
    public static IQueryDefBuilder Joins(this IQueryDefBuilder def, DynamicQueryParameters p)
    {
      List<QueryPropertyValue> props = p.Joins;
      if (props != null && props.Count > 0)
      {
        foreach (var prop in props)
        {
          def.AddJoin(prop);
        }
      }
      return def;
    }
    /// <summary>
    /// Strips leading underscores and dots from the name and appends the shared static counter.
    /// </summary>
    private static string parametercounter(string name)
    {
      if (_counter > 1000) { _counter = 0; }
      name = name.TrimStart('_').Replace(".", "");
      return $"{name}{_counter++}";
    }
    /// <summary>
    /// Appends one filter item. Parenthesis and connector items become literal tokens, and every
    /// other operation is rendered by AddProperty, which may also register a parameter. A Divide by
    /// zero, or a Between without exactly two values, renders as an empty string, so nothing is
    /// appended for it.
    /// </summary>
    public static IQueryDefBuilder Add(this IQueryDefBuilder def, QueryPropertyValue value)
    {
      string clause = value.OperationType switch
      {
        OperationType.OpenParenthesis => "(",
        OperationType.CloseParenthesis => ")",
        OperationType.And => " and",
        OperationType.Or => " or",
        _ => def.AddProperty(value),
      };
      def.QueryText += clause;
      return def;
    }
    /// <summary>
    /// Renders " JOIN {ValueDesig} IN {PropertyDesig}.{Value}"; for example, ValueDesig "t",
    /// PropertyDesig "r" and Value "tags" give " JOIN t IN r.tags". The switch has no fallback arm,
    /// so any other operation type throws SwitchExpressionException.
    /// </summary>
    public static IQueryDefBuilder AddJoin(this IQueryDefBuilder def, QueryPropertyValue q)
    {
      string clause = q.OperationType switch
      {
        OperationType.Join => $" JOIN {q.ValueDesig} IN {q.PropertyDesig}.{q.Value}",
      };
      def.QueryText += clause;
      return def;
    }
    static string AddProperty(this IQueryDefBuilder def, QueryPropertyValue value)
    {
      if (value.PropertyType == PropertyType.Name)
      {
        return def.AddPropertyName(value);
      }
      return def.AddPropertyValue(value);
    }
    /// <summary>
    /// Builds a condition against a parameter whose name comes from the builder's counter;
    /// PropertyName "_meta.size" with counter 7 gives "metasize7". The alias defaults to the root
    /// "r" when PropertyDesig is null.
    /// </summary>
    static string AddPropertyValue(this IQueryDefBuilder def, QueryPropertyValue value)
    {
      string parametername = def.ParameterNameCounter(value.PropertyName);
      string property = value.PropertyName;
      string reference = value.PropertyDesig ?? "r";
      OperationType operation = value.OperationType;

      // Type properties are stored as docType, and CosmosTypeFilter may render its own clause for
      // the operation. When it returns null, the generic switch below still runs, with property
      // already changed to docType.
      if (CosmosTypeFilter.IsTypeProperty(property))
      {
        property = "docType";
        if (CosmosTypeFilter.Clause(operation, value.PropertyType, reference, parametername) is string typeclause)
        {

          if (DynamicQueryBuilderEX.parameteroperation.Contains(operation))
          {
            def.AddParameter(parametername, value);
          }
          return " " + typeclause;
        }
      }

      // Whether a parameter is registered depends only on the operation, not on which text the
      // switch below produces.
      if (DynamicQueryBuilderEX.parameteroperation.Contains(operation))
      {
        def.AddParameter(parametername, value);
      }
      // Type tests such as IS_DEFINED take no value. Comparisons and the string and array
      // functions use @parametername, and the third CONTAINS/STARTSWITH/ENDSWITH argument is true
      // for case-insensitive matching. Equals and any unlisted operation fall to the default
      // equality arm.
      var ps = operation switch
      {
        OperationType.IsDefined => $" IS_DEFINED({reference}.{property})",
        OperationType.NotDefined => $" NOT IS_DEFINED({reference}.{property})",
        OperationType.IsArray => $" IS_ARRAY({reference}.{property})",
        OperationType.NotArray => $" NOT IS_ARRAY({reference}.{property})",
        OperationType.IsNull => $" IS_NULL({reference}.{property})",
        OperationType.NotNull => $" NOT IS_NULL({reference}.{property})",
        OperationType.IsBool => $" IS_BOOL({reference}.{property})",
        OperationType.NotBool => $" NOT IS_BOOL({reference}.{property})",
        OperationType.IsObject => $" IS_OBJECT({reference}.{property})",
        OperationType.NotObject => $" NOT IS_OBJECT({reference}.{property})",
        OperationType.IsPrimative => $" IS_PRIMATIVE({reference}.{property})",
        OperationType.NotPrimative => $" NOT IS_PRIMATIVE({reference}.{property})",
        OperationType.IsNumber => $" IS_NUMBER({reference}.{property})",
        OperationType.NotNumber => $" NOT IS_NUMBER({reference}.{property})",
        OperationType.IsString => $" IS_STRING({reference}.{property})",
        OperationType.NotString => $" NOT IS_STRING({reference}.{property})",
        OperationType.GreaterThan => $" {reference}.{property} > @{parametername}",
        OperationType.GreaterThanOrEqual => $" {reference}.{property} >= @{parametername}",
        OperationType.LessThan => $" {reference}.{property} < @{parametername}",
        OperationType.LessThanOrEqual => $" {reference}.{property} <= @{parametername}",
        OperationType.Contains => $" CONTAINS({reference}.{property}, @{parametername}, true)",
        OperationType.NotContains => $" NOT CONTAINS({reference}.{property}, @{parametername}, true)",
        OperationType.ContainsCaseSensitive => $" CONTAINS({reference}.{property}, @{parametername}, false)",
        OperationType.NotContainsCaseSensitive => $" NOT CONTAINS({reference}.{property}, @{parametername}, false)",
        OperationType.Between => GetBetween(value, property, parametername),
        OperationType.NotEquals => $" {reference}.{property} != @{parametername}",
        OperationType.ArrayContains => GetArrayContains(value, property, parametername),
        OperationType.NotArrayContains => GetNotArrayContains(value, property, parametername),
        OperationType.StartsWith => $" STARTSWITH({reference}.{property}, @{parametername}, true)",
        OperationType.StartsWithCaseSensative => $" STARTSWITH({reference}.{property}, @{parametername}, false)",
        OperationType.EndsWith => $" ENDSWITH({reference}.{property}, @{parametername}, true)",
        OperationType.EndsWithCaseSensative => $" ENDSWITH({reference}.{property}, @{parametername}, false)",
        OperationType.Add => $" {reference}.{property} + @{parametername}",
        OperationType.Subtract => $" {reference}.{property} - @{parametername}",
        OperationType.Multiply => $" {reference}.{property} * @{parametername}",
        OperationType.Divide => (value.Value.IsZero()) ? string.Empty : $" {reference}.{property} / @{parametername}",
        _ => $" {reference}.{property} = @{parametername}",
      };
      return ps;

    }

    /// <summary>
    /// Treats zero of the common numeric types, and the strings "0" and "0.0", as zero; "0.00",
    /// null and any other type count as non-zero.
    /// </summary>
    static bool IsZero(this object? value) => value switch
    {
      int i => i == 0,
      long l => l == 0,
      float f => f == 0,
      double d => d == 0,
      decimal m => m == 0.0m,
      string s => s == "0" || s == "0.0",
      _ => false,
    };
    

    /// <summary>
    /// Builds a condition that compares two document paths instead of binding a parameter;
    /// PropertyDesig "r", PropertyName "start", ValueDesig "t" and Value "end" with GreaterThan
    /// give " r.start &gt; t.end". Value is written into the text in its ToString form, and type
    /// properties are renamed to docType without asking CosmosTypeFilter for a clause.
    /// </summary>
    static string AddPropertyName(this IQueryDefBuilder def, QueryPropertyValue value)
    {
      string parametername = def.ParameterNameCounter(value.PropertyName);
      string property = CosmosTypeFilter.IsTypeProperty(value.PropertyName) ? "docType" : value.PropertyName;
      string reference = value.PropertyDesig;
      OperationType operation = value.OperationType;
      object? val = value.Value;
      string valRef = value.ValueDesig;

      var ps = operation switch
      {
        OperationType.IsDefined => $" IS_DEFINED({reference}.{property})",
        OperationType.NotDefined => $" NOT IS_DEFINED({reference}.{property})",
        OperationType.IsArray => $" IS_ARRAY({reference}.{property})",
        OperationType.NotArray => $" NOT IS_ARRAY({reference}.{property})",
        OperationType.IsNull => $" IS_NULL({reference}.{property})",
        OperationType.NotNull => $" NOT IS_NULL({reference}.{property})",
        OperationType.IsBool => $" IS_BOOL({reference}.{property})",
        OperationType.NotBool => $" NOT IS_BOOL({reference}.{property})",
        OperationType.IsObject => $" IS_OBJECT({reference}.{property})",
        OperationType.NotObject => $" NOT IS_OBJECT({reference}.{property})",
        OperationType.IsPrimative => $" IS_PRIMATIVE({reference}.{property})",
        OperationType.NotPrimative => $" NOT IS_PRIMATIVE({reference}.{property})",
        OperationType.IsNumber => $" IS_NUMBER({reference}.{property})",
        OperationType.NotNumber => $" NOT IS_NUMBER({reference}.{property})",
        OperationType.IsString => $" IS_STRING({reference}.{property})",
        OperationType.NotString => $" NOT IS_STRING({reference}.{property})",
        OperationType.GreaterThan => $" {reference}.{property} > {valRef}.{val}",
        OperationType.GreaterThanOrEqual => $" {reference}.{property} >= {valRef}.{val}",
        OperationType.LessThan => $" {reference}.{property} < {valRef}.{val}",
        OperationType.LessThanOrEqual => $"  {reference}.{property} <= {valRef}.{val}",
        OperationType.Contains => $" CONTAINS({reference}.{property}, {valRef}.{val}, true)",
        OperationType.NotContains => $" NOT CONTAINS({reference}.{property}, {valRef}.{val}, true)",
        OperationType.ContainsCaseSensitive => $" CONTAINS({reference}.{property}, {valRef}.{val}, false)",
        OperationType.NotContainsCaseSensitive => $" NOT CONTAINS({reference}.{property}, {valRef}.{val}, false)",
        OperationType.Between => GetBetween(value, property, parametername),
        OperationType.NotEquals => $" {reference}.{property} != {valRef}.{val}",
        OperationType.ArrayContains => GetArrayContains(value, property, parametername),
        OperationType.NotArrayContains => GetNotArrayContains(value, property, parametername),
        OperationType.StartsWith => $" STARTSWITH({reference}.{property}, {valRef}.{val}, true)",
        OperationType.StartsWithCaseSensative => $" STARTSWITH({reference}.{property}, {valRef}.{val}, false)",
        OperationType.EndsWith => $" ENDSWITH({reference}.{property},  {valRef}.{val}, true)",
        OperationType.EndsWithCaseSensative => $" ENDSWITH({reference}.{property},  {valRef}.{val}, false)",
        OperationType.Add => $" {reference}.{property} + {valRef}.{val}",
        OperationType.Subtract => $" {reference}.{property} - {valRef}.{val}",
        OperationType.Multiply => $"  {reference}.{property} * {valRef}.{val}",
        OperationType.Divide => (val.IsZero()) ? string.Empty : $" {reference}.{property} / {valRef}.{val}",
        _ => $"  {reference}.{property} = {valRef}.{val}",
      };
      return ps;
    }


    public static IQueryDefBuilder AddAnd(this IQueryDefBuilder def)
    {
      def.QueryText += " and";
      return def;
    }
    public static IQueryDefBuilder AddOpenParenthesis(this IQueryDefBuilder def)
    {
      // Opens a group already joined with " and", so a WHERE condition must come before it.
      def.QueryText += " and (";
      return def;
    }
    public static IQueryDefBuilder AddCloseParenthesis(this IQueryDefBuilder def)
    {
      def.QueryText += ")";
      return def;
    }
    /// <summary>
    /// Tells whether an item may be preceded by an implicit " and"; connectors and a closing
    /// parenthesis may not.
    /// </summary>
    public static bool IsAndable(this QueryPropertyValue? val)
    {
      if (val == null) return false;
      if (val.OperationType == OperationType.And || val.OperationType == OperationType.Or || val.OperationType == OperationType.CloseParenthesis) return false;
      return true;
    }
    /// <summary>
    /// Tells whether an item may be followed by an implicit " and"; connectors, an opening
    /// parenthesis and a missing predecessor may not, so "( a" never becomes "( and a".
    /// </summary>
    public static bool IsAndablePrev(this QueryPropertyValue? val)
    {
      if (val == null) return false;
      if (val.OperationType == OperationType.And || val.OperationType == OperationType.Or || val.OperationType == OperationType.OpenParenthesis) return false;
      return true;
    }
    public static IQueryDefBuilder AddOr(this IQueryDefBuilder def)
    {
      def.QueryText += " or";
      return def;
    }




    /// <summary>
    /// When PropertyType is Array, the parameter holds the array and the document property is the
    /// value sought; otherwise the document property is the array searched for the parameter's
    /// value.
    /// </summary>
    static string GetNotArrayContains(QueryPropertyValue value, string property, string parametername)
    {
      string reference = value.PropertyDesig ?? "r";
      if (value.PropertyType == PropertyType.Array)
      {
        return $" NOT ARRAY_CONTAINS(@{parametername}, {reference}.{property})";
      }

      return $" NOT ARRAY_CONTAINS({reference}.{property}, @{parametername})";
    }
    /// <summary>
    /// Same argument order rule as GetNotArrayContains, without the NOT.
    /// </summary>
    static string GetArrayContains(QueryPropertyValue value, string property, string parametername)
    {
      string reference = value.PropertyDesig ?? "r";

      if (value.PropertyType == PropertyType.Array)
      {
        return $" ARRAY_CONTAINS(@{parametername}, {reference}.{property})";
      }

      return $" ARRAY_CONTAINS({reference}.{property}, @{parametername})";
    }
    /// <summary>
    /// Renders BETWEEN only when Values has exactly two entries, naming the bounds parametername
    /// and parametername + "2", for example "age3" and "age32"; any other count yields an empty
    /// string.
    /// </summary>
    static string GetBetween(QueryPropertyValue value, string property, string parametername)
    {
      string parametername2 = parametername + "2";
      string reference = value.PropertyDesig ?? "r";
      int count = value.Values.Count();
      if (count == 2)
      {
        return $" {reference}.{property} BETWEEN(@{parametername}, @{parametername2})";
      }
      return string.Empty;
    }

    /// <summary>
    /// Appends an equality condition using the property name itself as the parameter name, so the
    /// value is stored under "@{property}"; a type property gets CosmosTypeFilter's clause instead.
    /// </summary>
    public static IQueryDefBuilder And(this IQueryDefBuilder def, string property, string value)
    {
      if (CosmosTypeFilter.IsTypeProperty(property))
      {
        def.QueryText += " and " + CosmosTypeFilter.Equals("r", property);
      }
      else
      {
        def.QueryText = $"{def.QueryText} and r.{property} = @{property}";
      }
      def.AddParameter(property, new QueryPropertyValue() { Value = value });
      return def;
    }
    /// <summary>
    /// Same as the two-argument overload, but with a caller-chosen parameter name, so several
    /// conditions on one property can use distinct parameters.
    /// </summary>
    public static IQueryDefBuilder And(this IQueryDefBuilder def, string property, string value, string parametername)
    {
      if (CosmosTypeFilter.IsTypeProperty(property))
      {
        def.QueryText += " and " + CosmosTypeFilter.Equals("r", parametername);
      }
      else
      {
        def.QueryText = $"{def.QueryText} and r.{property} = @{parametername}";
      }
      def.AddParameter(parametername, new QueryPropertyValue() { Value = value });
      return def;
    }
    /// <summary>
    /// Opens the WHERE clause; it must run once, before any method that appends " and", since those
    /// assume a WHERE is already present.
    /// </summary>
    public static IQueryDefBuilder Where(this IQueryDefBuilder def, string property, string value, string parametername)
    {
      if (CosmosTypeFilter.IsTypeProperty(property))
      {
        def.QueryText += " WHERE " + CosmosTypeFilter.Equals("r", parametername);
      }
      else
      {
        def.QueryText = $"{def.QueryText} WHERE r.{property} = @{parametername}";
      }
      def.AddParameter(parametername, new QueryPropertyValue() { Value = value });
      return def;
    }


  }
}
