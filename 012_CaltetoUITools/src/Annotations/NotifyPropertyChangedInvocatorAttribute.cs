namespace Calteto.UI.Tools.Annotations;

/// <summary>
/// Marks the method that raises PropertyChanged for the property named by its argument (a code-analysis hint).
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
{
    public NotifyPropertyChangedInvocatorAttribute()
    {
    }

    public NotifyPropertyChangedInvocatorAttribute(string parameterName)
    {
        ParameterName = parameterName;
    }

    public string ParameterName { get; }
}
