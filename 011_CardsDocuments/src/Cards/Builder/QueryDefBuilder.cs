/*
 * Holds the state that the DynamicQueryBuilderEX extensions work on: the growing query text, the
 * parameters keyed by "@name", an Execute flag, and a per-builder counter that keeps generated
 * parameter names unique.
 */
using Cards.Documents;
using Cards.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Calteto.Tools;

namespace Cards.Builder
{
  public class QueryDefBuilder : IQueryDefBuilder
  {
    private int _counter = 1;

    public Dictionary<string, QueryPropertyValue> parameters { get; } = new();

    public QueryDefBuilder(string defaultquery)
    {
      this.QueryText = defaultquery;
    }

    public bool Execute { get; set; } = false;

    public string QueryText { get; set; }

    /// <summary>
    /// Strips leading underscores and dots, then appends the counter, so "_meta.size" becomes
    /// "metasize1" and then "metasize2"; once the counter passes 1000 it restarts at 1.
    /// </summary>
    public string ParameterNameCounter(string name)
    {
      if (_counter > 1000) { _counter = 1; }
      name = name.TrimStart('_').Replace(".", "");
      return $"{name}{_counter++}";
    }

    public void AddParameter(string property, QueryPropertyValue value)
    {
      parameters.SafeAdd($"@{property}", value);
    }


    /// <summary>
    /// Coerces a value to the given property type, parsing strings as decimal, DateTime or bool. A
    /// pair with no matching arm throws SwitchExpressionException, and a malformed string throws
    /// from the parse.
    /// </summary>
    public object? Convert(object? val, PropertyType type)
    {
      object? p = (val, type) switch
      {
        (string, PropertyType.Name) => val,
        (string s, PropertyType.Number) => decimal.Parse(s),
        (int, PropertyType.Number) => val,
        (double, PropertyType.Number) => val,
        (decimal, PropertyType.Number) => val,
        (DateTime, PropertyType.Date) => val,
        (string s, PropertyType.Date) => DateTime.Parse(s),
        (bool, PropertyType.Bool) => val,
        (string s, PropertyType.Bool) => bool.Parse(s),
      };
      return p;
    }
  }
}
