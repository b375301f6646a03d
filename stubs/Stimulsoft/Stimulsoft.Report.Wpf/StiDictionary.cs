// Stand-in for Stimulsoft.Report.Dictionary.StiDictionary (Stimulsoft Reports): the data dictionary of a
// report, whose business objects are synchronized from the registered objects to a depth of nested members.
using System.Collections;

namespace Stimulsoft.Report.Dictionary;

public class StiDictionary
{
    private readonly StiReport _report;

    internal StiDictionary(StiReport report) => _report = report;

    /// <summary>Per business object, the column paths found by the last synchronization.</summary>
    public IReadOnlyDictionary<string, IReadOnlyList<string>> BusinessObjects { get; private set; } =
        new Dictionary<string, IReadOnlyList<string>>();

    public void SynchronizeBusinessObjects() => SynchronizeBusinessObjects(3);

    /// <summary>Reads the columns of every registered object, following members down `level` levels.</summary>
    public void SynchronizeBusinessObjects(int level)
    {
        BusinessObjects = _report.BusinessObjectsStore.ToDictionary(
            p => p.Key,
            p => (IReadOnlyList<string>)Columns(ItemType(p.Value), Math.Max(level, 1), string.Empty).ToList());
    }

    internal static Type? ItemType(object? value) => value switch
    {
        null => null,
        string s => typeof(string),
        IEnumerable items => items.Cast<object>().FirstOrDefault(i => i != null)?.GetType(),
        _ => value.GetType(),
    };

    internal static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
            || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
    }

    private static IEnumerable<string> Columns(Type? type, int level, string prefix)
    {
        if (type is null || IsSimple(type)) yield break;
        foreach (var property in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
        {
            if (IsSimple(property.PropertyType))
            {
                yield return prefix + property.Name;
            }
            else if (level > 1 && !typeof(IEnumerable).IsAssignableFrom(property.PropertyType))
            {
                foreach (var inner in Columns(property.PropertyType, level - 1, prefix + property.Name + ".")) yield return inner;
            }
        }
    }
}
