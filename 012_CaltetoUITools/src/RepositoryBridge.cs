using Calteto.Tools;

namespace Calteto.UI.Tools;

/// <summary>
/// Bridge until Calteto.Repository.ReflectionEX (003) is in the build (issue 3): 012 reads properties by path
/// through it. Meanwhile the same dotted-path read comes from Calteto.Tools (GetPropertyValue), without the
/// document view-model unwrapping. Being in this namespace it takes precedence over the imported one, so this
/// file must be deleted once ReflectionEX builds.
/// </summary>
internal static class ReflectionEX
{
    public static object GetProperty(this object obj, string property) =>
        obj == null || string.IsNullOrEmpty(property) ? null : obj.GetPropertyValue(property);
}
