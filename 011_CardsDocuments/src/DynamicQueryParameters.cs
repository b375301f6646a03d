/*
 * Describes a document query as plain data: a doc type, paging values, sort orders, selected
 * properties and two ordered lists of QueryPropertyValue entries. Add is the single entry point,
 * sending join entries to Joins and everything else to PropertiesAndValues. The static extension
 * class wraps Add in a fluent API: each helper builds one entry from a property name, a string
 * value or value list, a property type and an operation type, then returns the same instance so
 * calls can be chained. Or, And and parenthesis markers are appended to PropertiesAndValues as
 * entries carrying only an operation type, so the order of calls is the order of the filter
 * expression.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Cards.Documents;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents;

/// <summary>
/// Untyped form of the query; the generic subclass below only fills in DocType and an optional
/// context.
/// </summary>
public class DynamicQueryParameters : QueryParameters
{

	/// <summary>
	/// Set automatically to the type name by DynamicQueryParameters&lt;T&gt;, otherwise left for
	/// the caller.
	/// </summary>
	public string? DocType { get; set; }
	public int Take { get; set; }
	public int Skip { get; set; }
	public string? ContinuationToken { get; set; }

	public List<OrderByProperty> OrderBy { get; set; } = new();
	public List<string?> SelectProperties { get; set; } = new();

	/// <summary>
	/// Starts as true, so a new instance asks for all results unless the caller turns it off.
	/// </summary>
	public bool ReturnAllResults { get; set; } = true;

	/// <summary>
	/// Kept apart from PropertiesAndValues, so join entries never sit between the conditions and
	/// their And, Or and parenthesis markers.
	/// </summary>
	public List<QueryPropertyValue> Joins { get; set; } = [];
	public List<QueryPropertyValue> PropertiesAndValues { get; set; } = [];

	/// <summary>
	/// Routing is decided only by OperationType; every helper below funnels through here, except
	/// the connector and parenthesis helpers, which write to PropertiesAndValues directly.
	/// </summary>
	public void Add(QueryPropertyValue item)
	{
		if (item.OperationType == OperationType.Join)
		{
			Joins.SafeAdd(item);
		}
		else
		{
			PropertiesAndValues.SafeAdd(item);
		}
	}

	/// <summary>
	/// Each item goes through Add, so a mixed sequence is split into the two lists while keeping
	/// the relative order within each.
	/// </summary>
	public void AddRange(IEnumerable<QueryPropertyValue> items)
	{
		foreach (var item in items)
		{
			Add(item);
		}
	}

}


/// <summary>
/// DocType comes from typeof(T).Name, the simple name without a namespace, so two types with the
/// same name in different namespaces give the same DocType.
/// </summary>
public class DynamicQueryParameters<T> : DynamicQueryParameters
{
	/// <summary>
	/// Chains to the parameterless constructor first, so DocType is set whether or not a context is
	/// supplied.
	/// </summary>
	public DynamicQueryParameters(object context) : this()
	{
		_context = context;
	}
	public DynamicQueryParameters()
	{
		DocType = typeof(T).Name;
	}
	object? _context;
	/// <summary>
	/// Excluded from JSON so the context object stays local and is not serialized with the query.
	/// </summary>
	[JsonIgnore]
	public object? Context => _context;

}

public static class DynamicQueryParametersEX
{

	public static DynamicQueryParameters AddString(this DynamicQueryParameters p, string property, string value, OperationType optype = OperationType.Equals)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, PropertyType = PropertyType.String, OperationType = optype });
		return p;
	}
	/// <summary>
	/// PropertyType is not set here, so it keeps whatever default QueryPropertyValue gives it; the
	/// same holds for the starts-with, ends-with and not-contains helpers.
	/// </summary>
	public static DynamicQueryParameters AddContains(this DynamicQueryParameters p, string property, string value, bool caseSensative = false)
	{
		if (caseSensative)
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.ContainsCaseSensitive });
		}
		else
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.Contains });
		}
		return p;
	}
	/// <summary>
	/// Takes the values before the property name, the reverse of the other helpers, and stores them
	/// in Values rather than Value.
	/// </summary>
	public static DynamicQueryParameters ArrayContains(this DynamicQueryParameters p, IEnumerable<string> values,string property )
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, Values = values, OperationType = OperationType.ArrayContains, PropertyType = PropertyType.Array });
	
		return p;
	}

	public static DynamicQueryParameters NotArrayContains(this DynamicQueryParameters p, IEnumerable<string> values, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, Values = values, OperationType = OperationType.NotArrayContains, PropertyType = PropertyType.Array });

		return p;
	}

	public static DynamicQueryParameters AddStartsWith(this DynamicQueryParameters p, string property, string value, bool caseSensative = false)
	{
		if (caseSensative)
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.StartsWithCaseSensative });
		}
		else
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.StartsWith });
		}
		return p;
	}
	public static DynamicQueryParameters AddEndsWith(this DynamicQueryParameters p, string property, string value, bool caseSensative = false)
	{
		if (caseSensative)
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.EndsWithCaseSensative });
		}
		else
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.EndsWith });
		}
		return p;
	}
	public static DynamicQueryParameters AddNotContains(this DynamicQueryParameters p, string property, string value, bool caseSensative = false)
	{
		if (caseSensative)
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.NotContainsCaseSensitive});
		}
		else
		{
			p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, OperationType = OperationType.NotContains });
		}
		return p;
	}
	/// <summary>
	/// The "o" format also records DateTime.Kind: a UTC value ends in Z, a local value carries its
	/// offset, and an unspecified one has neither.
	/// </summary>
	public static DynamicQueryParameters AddDate(this DynamicQueryParameters p, string property, DateTime value, OperationType optype = OperationType.Equals)
	{
		// Formatted with the round-trip ISO 8601 pattern, so the same date produces
		// the same text on every machine regardless of culture.
		string v = value.ToString("o", CultureInfo.InvariantCulture);

		p.Add(new QueryPropertyValue() { PropertyName = property, Value = v, PropertyType = PropertyType.Date, OperationType = optype });
		return p;
	}

	/// <summary>
	/// The number arrives as a string and is stored unchanged, with no parsing or culture
	/// conversion.
	/// </summary>
	public static DynamicQueryParameters AddNumber(this DynamicQueryParameters p, string property, string value, OperationType optype = OperationType.Equals)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, Value = value, PropertyType = PropertyType.Number, OperationType = optype });
		return p;
	}

	/// <summary>
	/// bool.ToString yields "True" or "False", capitalised.
	/// </summary>
	public static DynamicQueryParameters AddBool(this DynamicQueryParameters p, string property, bool value, OperationType optype = OperationType.Equals)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, Value = value.ToString(), PropertyType = PropertyType.Bool, OperationType = optype });
		return p;
	}

	/// <summary>
	/// The property type comes from GetJsonType on the value, and the text from value.ToString()
	/// under the current culture, unlike AddDate, which fixes the invariant culture.
	/// </summary>
	public static DynamicQueryParameters Add<T>(this DynamicQueryParameters p, string property, T value, OperationType optype = OperationType.Equals)
	{
		var t = value.GetJsonType();
		p.Add(new QueryPropertyValue() { PropertyName = property, Value = value.ToString(), PropertyType = t, OperationType = optype });
		return p;
	}
	/// <summary>
	/// Existence and type tests carry only a property name and an operation type; Value stays
	/// unset.
	/// </summary>
	public static DynamicQueryParameters AddIsDefined(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsDefined });
		return p;
	}
	public static DynamicQueryParameters AddNotDefined(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotDefined });
		return p;
	}
	/// <summary>
	/// Appended straight to PropertiesAndValues, so the marker sits at the current position of the
	/// filter sequence.
	/// </summary>
	public static DynamicQueryParameters OpenParenthesis(this DynamicQueryParameters p)
	{
		p.PropertiesAndValues.OpenParenthesis();
		return p;
	}
	public static DynamicQueryParameters CloseParenthesis(this DynamicQueryParameters p)
	{
		p.PropertiesAndValues.CloseParenthesis();
		return p;
	}
	public static DynamicQueryParameters Or(this DynamicQueryParameters p)
	{
		p.PropertiesAndValues.Or();
		return p;
	}
	/// <summary>
	/// The connector entry has no property name or value; its meaning comes only from its place
	/// between other entries.
	/// </summary>
	public static void Or(this IList<QueryPropertyValue> items)
	{
		items.Add(new QueryPropertyValue() { OperationType = OperationType.Or });
	}
	public static DynamicQueryParameters And(this DynamicQueryParameters p)
	{
		p.PropertiesAndValues.And();
		return p;
	}
	public static void And(this IList<QueryPropertyValue> items)
	{
		items.Add(new QueryPropertyValue() { OperationType = OperationType.And });
	}
	public static void OpenParenthesis(this IList<QueryPropertyValue> items)
	{
		items.Add(new QueryPropertyValue() { OperationType = OperationType.OpenParenthesis });
	}
	public static void CloseParenthesis(this IList<QueryPropertyValue> items)
	{
		items.Add(new QueryPropertyValue() { OperationType = OperationType.CloseParenthesis });
	}

	/// <summary>
	/// Appends Or before the condition, so it relies on a condition already being in the list; for
	/// example, AddString("a", "x").OrNotDefined("b") gives [a Equals x, Or, b NotDefined].
	/// </summary>
	public static DynamicQueryParameters OrNotDefined(this DynamicQueryParameters p, string property)
	{
		p.PropertiesAndValues.Or();
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotDefined });
		return p;
	}
	public static DynamicQueryParameters AddIsNull(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsNull });
		return p;
	}
	public static DynamicQueryParameters AddNotNull(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotNull });
		return p;
	}
	public static DynamicQueryParameters AddIsObject(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsObject });
		return p;
	}
	public static DynamicQueryParameters AddNotObject(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotObject });
		return p;
	}
	public static DynamicQueryParameters AddIsPrimative(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsPrimative });
		return p;
	}
	public static DynamicQueryParameters AddNotPrimative(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotPrimative });
		return p;
	}
	public static DynamicQueryParameters AddIsNumber(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsNumber });
		return p;
	}
	public static DynamicQueryParameters AddNotNumber(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotNumber });
		return p;
	}

	public static DynamicQueryParameters AddIsArray(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsArray });
		return p;
	}
	public static DynamicQueryParameters AddNotArray(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotArray });
		return p;
	}
	public static DynamicQueryParameters AddIsBool(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsBool });
		return p;
	}
	public static DynamicQueryParameters AddNotBool(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotBool });
		return p;
	}
	public static DynamicQueryParameters AddIsString(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.IsString });
		return p;
	}
	public static DynamicQueryParameters AddNotString(this DynamicQueryParameters p, string property)
	{
		p.Add(new QueryPropertyValue() { PropertyName = property, OperationType = OperationType.NotString });
		return p;
	}
	/// <summary>
	/// Each name goes through SafeAdd in the order given; calling with no names leaves
	/// SelectProperties unchanged.
	/// </summary>
	public static DynamicQueryParameters Select(this DynamicQueryParameters p, params string[] properties)
	{
		foreach (var item in properties)
		{
			p.SelectProperties.SafeAdd(item);
		}
		
		return p;
	}
}
