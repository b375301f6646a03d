/*
 * Copies public property values between objects by name, reading each with GetPropertyValue and
 * writing with TrySetProperty. Map and JsonMap build a list of names and turn each into a
 * same-name PropertyMapping. They then drop mappings whose From appears in the exclusions and copy
 * the rest. Map<T, K> afterwards applies the caller's own mappings, so renamed targets are set
 * after the name-for-name pass.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Calteto.Tools;

public static class Mapper
{
    /// <summary>
    /// Takes property names from the static type T, not from the runtime types of the objects.
    /// </summary>
    public static void Map<T>(this T from, T to, IEnumerable<PropertyMapping> exclusions)
    {
        var props = typeof(T).GetPublicInstancePropertyNames();
        SetValues(from, to, props, exclusions);
    }

    /// <summary>
    /// Exclusions match on From only.
    /// </summary>
    private static void SetValues<T, K>(T from, K to, IEnumerable<PropertyMapping> props, IEnumerable<PropertyMapping> exclusions = null)
    {
        exclusions = exclusions ?? Enumerable.Empty<PropertyMapping>();
        foreach (var propMap in props ?? Enumerable.Empty<PropertyMapping>())
        {
            if (!exclusions.Any(p => p.From == propMap.From))
            {
                var val = from.GetPropertyValue(propMap.From);
                to.TrySetProperty(propMap.To, val);
            }
        }
    }

    private static void SetValues<T, K>(T from, K to, IEnumerable<string> props, IEnumerable<PropertyMapping> exclusions = null)
    {
        var map = props.Select(p => new PropertyMapping { From = p, To = p });
        SetValues(from, to, map, exclusions);
    }

    /// <summary>
    /// Names from both sides are tried, including names only one object has. The second pass
    /// applies the mappings that are not excluded. When mappings is null, nothing more is copied.
    /// </summary>
    public static void Map<T, K>(this T from, K to, IEnumerable<PropertyMapping> mappings = null)
    {
        var exclusions = mappings?.Where(m => m.Exclude) ?? Enumerable.Empty<PropertyMapping>();
        var fromProps = from.GetType().GetPublicInstancePropertyNames();
        var toProps = to.GetType().GetPublicInstancePropertyNames();
        var allPossibleProps = fromProps.Union(toProps);
        SetValues(from, to, allPossibleProps, exclusions);
        SetValues(from, to, mappings?.Except(exclusions));
    }

    /// <summary>
    /// Copies the public properties the two objects share, or only those named in include, and
    /// never those named in exclude.
    /// </summary>
    public static void AutoMap(this object from, object to, IEnumerable<string> exclude = null, IEnumerable<string> include = null)
    {
        // A non-null include replaces the shared-name list entirely.
        var props = include ?? from.GetType().GetPublicInstancePropertyNames().Intersect(to.GetType().GetPublicInstancePropertyNames());
        var excluded = new HashSet<string>(exclude ?? Enumerable.Empty<string>());
        foreach (var prop in props.Where(p => !excluded.Contains(p)))
            to.TrySetProperty(prop, from.GetPropertyValue(prop));
    }

    public static void JsonMap<T>(this T from, T to)
    {
        var fromProps = from.GetType().GetPublicInstancePropertyNames();
        var toProps = to.GetType().GetPublicInstancePropertyNames();
        // Only the target type's ignored names are removed.
        var jsonIgnored = to.GetType().GetIgnoredPropertyNames();
        var allPossibleProps = fromProps.Union(toProps).Except(jsonIgnored);
        SetValues(from, to, allPossibleProps);
    }
}

/// <summary>
/// Pairs a source property name with a target name. When Exclude is set, Map&lt;T, K&gt; skips
/// every copy from that From name.
/// </summary>
public class PropertyMapping
{
    public string From { get; set; }

    public string To { get; set; }

    public bool Exclude { get; set; }
}
