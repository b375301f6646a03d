/*
 * Imports documents of type T from delimited text or from ready-made JSON documents. CSVData and
 * TABData split the text into lines and fields and key each row by the title row or by Item0,
 * Item1 and so on. Each row then becomes a JsonDocument. ImportData creates one T per row with its
 * parameterless constructor. For each key in the property mappings, it converts the cell text and
 * either passes it to the mapping's action or sets the named property. Keys without a mapping are
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Calteto.Repository;
using Calteto.Tools;

namespace Cards.Documents.Tools;

public class DataImporter<T> where T : IDocument
{
    private IData? _data;
    private IEnumerable<JsonDocument>? _items;
    /// <summary>
    /// Keys are column names; each value holds the target property name and an optional setter used
    /// instead of plain assignment.
    /// </summary>
    private IDictionary<string, (string, Action<T,object>)> _propertyMappings;

    public DataImporter(IData? data, IDictionary<string, (string,Action<T,object>)>? propertyMappings = null)
    {
        _data = data;
        _propertyMappings = propertyMappings ?? new Dictionary<string, (string, Action<T, object>)>();
    }

    public DataImporter(IEnumerable<JsonDocument>? items, IDictionary<string, (string, Action<T, object>)>? propertyMappings = null)
    {
        _items = items;
        _propertyMappings = propertyMappings ?? new Dictionary<string, (string, Action<T, object>)>();
    }

    public static IEnumerable<T> ImportCSV(string data, bool hasTitleRow, IDictionary<string, (string, Action<T, object>)> propertyMatches)
    {
        var importer = new DataImporter<T>(new CSVData(data, hasTitleRow), propertyMatches);
        return importer.ImportData();
    }

    public static IEnumerable<T> ImportTAB(string data, bool hasTitleRow, IDictionary<string, (string, Action<T, object>)> propertyMatches)
    {
        var importer = new DataImporter<T>(new TABData(data, hasTitleRow), propertyMatches);
        return importer.ImportData();
    }

    public IDictionary<string, (string, Action<T, object>)> PropertyMatches
    {
        get { return _propertyMappings; }
    }

    /// <summary>
    /// Results are yielded lazily, so each enumeration runs the import again and builds new
    /// objects.
    /// </summary>
    public IEnumerable<T> ImportData()
	{
        // JSON items passed to the constructor take precedence over text data; with neither,
        // nothing is produced.
        var items = _items ?? _data?.SplitData() ?? [];
        foreach (var item in items)
		{
			var obj = Activator.CreateInstance<T>();
            foreach(var key in item.Keys())
            {
                var val = item.Property(key).ToString();
                if (val is not null)
                {
                    TrySetProperty(obj, key, val);
                }
            }
            yield return obj;
		}
    }

    private void TrySetProperty(T item, string name, string value)
    {
        // Any exception from conversion or assignment is caught, so one bad cell leaves that
        // property as constructed and the row is still yielded.
        try
        {
            if (PropertyMatches.ContainsKey(name))
            {
                var (property, option) = PropertyMatches[name];
                var val = item!.Property(property)!.Convert(value);
                if (option is not null)
                {
                    option(item, val);
                }
                else
                {
                    item!.TrySetProperty(property, val);
                }
            }
        }
        catch(Exception ex)
        {
            var e = ex.ToString();
        }
    }
}


public class PropertyMatch
{
    public string Key { get; set; }

    public string Property { get; set; }
}

#region Data

public class CSVData : BaseData
{
    public CSVData(string csv, bool hasTitlesRow) : base(csv, hasTitlesRow)
    {
    }

    protected override char Delimiter { get { return ','; } }
}

public class TABData : BaseData
{
    public TABData(string data, bool hasTitlesRow) : base(data, hasTitlesRow)
    {
    }

    protected override char Delimiter { get { return '\t'; } }
}

public abstract class BaseData : IData
{
    private string _data;
    private bool _hasTitlesRow;

    public BaseData(string data, bool hasTitlesRow)
    {
        _data = data;
        _hasTitlesRow = hasTitlesRow;
    }

    /// <summary>
    /// Alternation tries \r\n first, so a CRLF pair counts as one line break.
    /// </summary>
    protected virtual string NewLine => @"\r\n|\r|\n";

    protected abstract char Delimiter { get; }

	public IEnumerable<JsonDocument> SplitData()
	{
		var lines = Regex.Split(_data, NewLine)
                          .Where(l => l.NotEmpty()).ToList();
        // Lines that NotEmpty rejects are dropped before the title row is read.
        if (lines.Count == 0) return [];
        var firstrow = SeparateLine(lines[0]);
        return Rows().ToList();

        List<string> Columns(List<string> data)
        {
            // Without a title row, each row is keyed Item0 to ItemN-1 for its own N fields, so
            // every row matches its columns.
            if (_hasTitlesRow) return firstrow;
            int counter = 0;
            return data.Select((s) => $"Item{counter++}").ToList();
        }

        IEnumerable<JsonDocument> Rows()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                if (_hasTitlesRow && i == 0) continue;
                var data = SeparateLine(lines[i]);
                var cols = Columns(data);
                // With a title row, rows whose field count differs from the title's are skipped;
                // duplicate titles make ToDictionary throw.
                if (data.Count == cols.Count) yield return cols.Zip(data, (key, val) => (key, val)).ToDictionary(t => t.key, t => t.val).FromObject();
            }
        }
	}

    /// <summary>
    /// Quote characters toggle quoted mode and are dropped, so a delimiter inside quotes stays in
    /// the field. With a comma delimiter, a,"b,c",d gives a, b,c and d. A trailing delimiter yields
    /// a final empty field.
    /// </summary>
    public List<string> SeparateLine(string line)
    {
		var result = new List<string>();
		char separator = Delimiter;
		StringBuilder current = new StringBuilder();
		bool inQuotes = false;
		char quoteChar = '"';

		foreach (var c in line)
		{
			if (c.Equals(quoteChar))
			{
				inQuotes = !inQuotes; // toggle state
			}
			else if (c.Equals(separator) && !inQuotes)
			{
				string item = current.ToString();
				result.Add(item);
				current.Clear();
			}
			else
			{
				current.Append(c);
			}
		}
		// add last value
		result.Add(current.ToString());

		return result;
	}
}
#endregion
