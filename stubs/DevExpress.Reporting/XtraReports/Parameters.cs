// Stand-in for DevExpress.XtraReports.Parameters.Parameter and the report's parameter collection
// (DevExpress Reporting).
using System.Collections.ObjectModel;

namespace DevExpress.XtraReports.Parameters;

public class Parameter
{
    public string Name { get; set; } = string.Empty;
    public object? Value { get; set; }
}

public class ParameterCollection : Collection<Parameter>
{
    /// <summary>The parameter of that name, or null.</summary>
    public Parameter? this[string name] => this.FirstOrDefault(p => p.Name == name);
}
