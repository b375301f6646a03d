// Stand-in for DevExpress.DataAccess.ObjectBinding.ObjectDataSource (DevExpress DataAccess): a named
// component holding the object a report reads its rows from.
using System.Collections;
using System.ComponentModel;

namespace DevExpress.DataAccess.ObjectBinding;

public class ObjectDataSource : Component
{
    public string Name { get; set; } = string.Empty;

    public object? DataSource { get; set; }

    /// <summary>The public properties of the rows, read by Fill.</summary>
    public IReadOnlyList<string> Members { get; private set; } = [];

    /// <summary>Reads the member names of the data's rows (of an item of a sequence).</summary>
    public void Fill()
    {
        var type = DataSource switch
        {
            Type t => t,
            string => typeof(string),
            IEnumerable items => items.Cast<object>().FirstOrDefault(i => i != null)?.GetType(),
            { } one => one.GetType(),
            null => null,
        };
        Members = type?.GetProperties().Where(p => p.GetIndexParameters().Length == 0).Select(p => p.Name).ToList() ?? [];
    }
}
