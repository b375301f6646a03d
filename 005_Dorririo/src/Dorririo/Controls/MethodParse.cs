using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calteto.Repository;

namespace DorriRio.Controls;

/// <summary>
/// A column's ItemsSourceMethod split into the method name and its parameters; each parameter
/// names a property of the grid row whose value is passed.
/// </summary>
public class MethodParse
{
    public string Method { get; set; } = string.Empty;

    public List<string> Parameters { get; set; } = new();

    /// <summary>
    /// Calls the public method of <paramref name="target"/> with the row's values; null when it has
    /// no method of that name taking that many parameters.
    /// </summary>
    public object? Invoke(object target, object row)
    {
        var method = target.GetType()
            .GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .FirstOrDefault(m => m.Name == Method && m.GetParameters().Length == Parameters.Count);
        return method?.Invoke(target, Parameters.Select(p => row.GetProperty(p)).ToArray());
    }
}
