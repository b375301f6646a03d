// Part of the stand-in for DevExpress XtraPrinting (DevExpress Reporting): the document a report prints,
// as plain lines, one per data row, indented by the depth of its band.
using System.Collections;
using System.Globalization;
using DevExpress.XtraPrinting.Native;

namespace DevExpress.XtraPrinting;

public class PrintingDocument
{
    private readonly List<string> _lines = [];

    public PrintingDocument(string title)
    {
        if (!string.IsNullOrEmpty(title)) _lines.Add(title);
    }

    public IReadOnlyList<string> Lines => _lines;

    /// <summary>A row's simple public values as "Name: value" pairs; a simple row prints itself.</summary>
    public void AddRow(int depth, object row)
    {
        var indent = new string(' ', depth * 2);
        if (IsSimple(row.GetType()))
        {
            _lines.Add(indent + Format(row));
            return;
        }
        var values = row.GetType().GetProperties()
            .Where(p => p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType))
            .Select(p => (p.Name, Value: Read(p, row)))
            .Where(v => v.Value != null)
            .Select(v => $"{v.Name}: {Format(v.Value!)}");
        _lines.Add(indent + string.Join("; ", values));
    }

    public byte[] ToPdf() => PdfTextWriter.Write(_lines);

    private static object? Read(System.Reflection.PropertyInfo property, object row)
    {
        try
        {
            return property.GetValue(row);
        }
        catch (System.Reflection.TargetInvocationException)
        {
            // A property that throws on this row prints as missing.
            return null;
        }
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
            || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
    }

    private static string Format(object value) => value switch
    {
        DateTime d => d.ToString(d.TimeOfDay == TimeSpan.Zero ? "d" : "g", CultureInfo.CurrentCulture),
        IFormattable f => f.ToString(null, CultureInfo.CurrentCulture),
        _ => value.ToString() ?? string.Empty,
    };
}
