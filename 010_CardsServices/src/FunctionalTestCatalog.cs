/*
 * Serves a fixed set of in-memory documents, all under one company id: a user, a company, an
 * employee with two job codes, a time card, a clock operation, a material type and a material
 * size. Query<T> gets the documents for T from Documents and keeps those that pass Matches, which
 * compares filter values with properties read by reflection. Query<T, TResult> adds a projection
 * that copies same-named properties into TResult. The time card and clock operation take their
 * week ending from an Equals filter on WeekEndingDate, so a query with an integer week gets back a
 * record for that week.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cards.Documents;
using Calteto.Tools;

namespace Cards.Services;

public static class FunctionalTestCatalog
{
    /// <summary>
    /// Each call returns a new admin user object.
    /// </summary>
    public static user User()
    {
        return new()
        {
            Id = "user~functional-test",
            CompanyId = "company~functional-test",
            DisplayName = "Functional Test",
            Email = "functional-test@functional.example",
            username = "functional-test",
            UserType = UserType.ADMIN,
            IsActive = true
        };
    }

    /// <summary>
    /// Only Company has an offline value; any other T gets default, which is null for reference
    /// types.
    /// </summary>
    public static T OfflineGet<T>()
    {
        if (typeof(T) == typeof(Company))
        {
            return (T)(object)Company();
        }
        return default;
    }

    /// <summary>
    /// With null parameters no filtering happens and all canned documents for T are returned; a
    /// type with no canned documents gives an empty list.
    /// </summary>
    public static IList<T> Query<T>(DynamicQueryParameters parameters)
    {
        IEnumerable<T> items = Documents(typeof(T), parameters).OfType<T>();
        if (parameters != null)
        {
            items = items.Where(item => Matches(item, parameters));
        }
        return items.ToList();
    }

    /// <summary>
    /// When TResult is T, the filtered rows are returned unchanged; otherwise each row is
    /// projected, and a row whose projection is null is dropped.
    /// </summary>
    public static IList<TResult> Query<T, TResult>(DynamicQueryParameters parameters)
    {
        var rows = Query<T>(parameters);
        if (typeof(TResult) == typeof(T))
        {
            // The cast goes through object because the compiler cannot show that IList<T> is
            // IList<TResult>; the type check above guarantees it.
            return (IList<TResult>)(object)rows;
        }

        var result = new List<TResult>();
        foreach (var row in rows)
        {
            TResult projection = TryProject<TResult>(row);
            if (projection != null)
            {
                result.Add(projection);
            }
        }
        return result;
    }

    private static Company Company()
    {
        return new Company
        {
            Id = "company~functional-test",
            CompanyId = "company~functional-test",
            Name = "Functional Test"
        };
    }

    private static IEnumerable<object> Documents(Type type, DynamicQueryParameters parameters)
    {
        // Each known type yields exactly one document; the parameters only supply the week ending
        // for time cards and clock operations.
        if (type == typeof(employee)) return new[] { Employee() };
        if (type == typeof(timecard)) return new[] { TimeCard(parameters) };
        if (type == typeof(ClockOperation)) return new[] { CreateClockOperation(parameters) };
        if (type == typeof(mtype)) return new[] { MaterialType() };
        if (type == typeof(msize)) return new[] { MaterialSize() };
        return Array.Empty<object>();
    }

    private static employee Employee()
    {
        var employee = new employee
        {
            Id = "employee~functional-test",
            CompanyId = "company~functional-test",
            FirstName = "Ada",
            LastName = "Tester",
            Department = "SHOP",
            IsActive = true,
            Email = "ada.tester@functional.example"
        };
        employee.Jobcodes.Add(Code("100", "Shop"));
        employee.Jobcodes.Add(Code("200", "Field"));
        return employee;
    }

    private static jobcode Code(string code, string description)
    {
        return new jobcode { Code = code, Description = description, IsClockable = true };
    }

    private static timecard TimeCard(DynamicQueryParameters parameters)
    {
        // The first Equals filter on WeekEndingDate sets the week; without one, today's date
        // converted by ToLong is used. Echoing the filter value lets the later Equals match on
        // that property succeed.
        var weekEnding = FilterInt(parameters, nameof(timecard.WeekEndingDate)) ?? DateTime.Today.ToLong();
        return new timecard
        {
            Id = "timecard~functional-test",
            CompanyId = "company~functional-test",
            EmployeeId = "employee~functional-test",
            Code = "100",
            WeekEndingDate = weekEnding,
            Hours = 8,
            TimeIn = FromLong(weekEnding)
        };
    }

    private static ClockOperation CreateClockOperation(DynamicQueryParameters parameters)
    {
        var weekEnding = FilterInt(parameters, nameof(ClockOperation.WeekEndingDate)) ?? DateTime.Today.ToLong();
        return new ClockOperation
        {
            Id = "clockoperation~functional-test",
            CompanyId = "company~functional-test",
            EmployeeId = "employee~functional-test",
            Code = "100",
            WeekEndingDate = weekEnding,
            TimeStamp = FromLong(weekEnding),
            Manual = true,
            Action = ClockAction.CLOCKIN
        };
    }

    private static mtype MaterialType()
    {
        var type = new mtype { Id = "mtype~functional-test", CompanyId = "company~functional-test" };
        type.Aliases.Add("W");
        return type;
    }

    private static msize MaterialSize()
    {
        var size = new msize
        {
            Id = "msize~functional-test",
            CompanyId = "company~functional-test",
            mtypeId = "mtype~functional-test",
            defaultGrade = "A36"
        };
        size.Aliases.Add("W12x26");
        size.MGrades.Add("A36");
        size.MGrades.Add("A992");
        return size;
    }

    private static bool Matches(object item, DynamicQueryParameters parameters)
    {
        foreach (QueryPropertyValue filter in parameters.PropertiesAndValues)
        {
            // Only Equals and ArrayContains filters can reject an item below; every other
            // operation type, NotArrayContains included, lets it through.
            if (filter.OperationType != OperationType.Equals &&
                filter.OperationType != OperationType.ArrayContains &&
                filter.OperationType != OperationType.NotArrayContains)
            {
                continue;
            }
            // A filter naming a property the item does not have is ignored rather than failing the
            // match.
            var property = item.GetType().GetProperty(filter.PropertyName ?? string.Empty);
            if (property == null)
            {
                continue;
            }
            var current = property.GetValue(item);
            if (filter.OperationType == OperationType.Equals && !Same(current, filter.Value)) return false;
            if (filter.OperationType == OperationType.ArrayContains && !Contains(current, filter.Values)) return false;
        }
        return true;
    }

    /// <summary>
    /// True when the property's text equals the text of any filter value, compared exactly and
    /// case-sensitively; a null value list never matches.
    /// </summary>
    private static bool Contains(object current, IEnumerable<object> values)
    {
        if (values == null) return false;
        var text = AsText(current);
        foreach (var value in values)
        {
            if (string.Equals(text, AsText(value), StringComparison.Ordinal)) return true;
        }
        return false;
    }

    private static bool Same(object current, object expected)
    {
        // Null equals only null.
        if (current == null || expected == null) return current == null && expected == null;
        // A bool property compares with the parsed expected value, so "false" matches false; an
        // expected value that does not parse falls through to the text comparison.
        if (current is bool currentBool && bool.TryParse(expected.ToString(), out bool expectedBool))
        {
            return currentBool == expectedBool;
        }
        // Everything else compares as invariant-culture text, ignoring case, so the int 100
        // matches the string "100".
        return string.Equals(
            AsText(current),
            AsText(expected),
            StringComparison.OrdinalIgnoreCase);
    }

    private static string AsText(object value)
    {
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    private static int? FilterInt(DynamicQueryParameters parameters, string name)
    {
        // Takes the first Equals filter with this name. An int value is used as is, any other
        // value is parsed as an invariant integer, and a failed parse gives null.
        object value = parameters?.PropertiesAndValues
            .FirstOrDefault(filter => filter.PropertyName == name &&
                                      filter.OperationType == OperationType.Equals)?.Value;
        if (value == null) return null;
        if (value is int i) return i;
        return int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i)
            ? i
            : (int?)null;
    }

    private static DateTime FromLong(int value)
    {
        // Values below the threshold, including 0 and negatives, fall back to today at 8:00.
        if (value < 19000101) return DateTime.Today.Date.AddHours(8);
        try
        {
            // The integer is split by digits: value / 10000 is the year, value / 100 % 100 the
            // month and value % 100 the day, at 8:00. A month pair of 13 or a day pair of 00
            // throws and falls back to today.
            return new DateTime(value / 10000, value / 100 % 100, value % 100, 8, 0, 0);
        }
        catch (ArgumentOutOfRangeException)
        {
            return DateTime.Today.Date.AddHours(8);
        }
    }

    private static TResult TryProject<TResult>(object source)
    {
        try
        {
            // The true argument allows a non-public parameterless constructor; a type without one
            // throws MissingMethodException, which becomes default below.
            object target = Activator.CreateInstance(typeof(TResult), true);
            if (target == null) return default;
            foreach (PropertyInfo destination in typeof(TResult).GetProperties(
                BindingFlags.Instance | BindingFlags.Public))
            {
                if (!destination.CanWrite)
                {
                    continue;
                }
                // Source properties are matched by name only. A value is copied when it is null or
                // its runtime type fits the destination; otherwise the destination keeps its
                // constructed value.
                PropertyInfo source_property = source.GetType().GetProperty(destination.Name);
                if (source_property == null || !source_property.CanRead)
                {
                    continue;
                }
                object value = source_property.GetValue(source);
                if (value == null || destination.PropertyType.IsInstanceOfType(value))
                {
                    destination.SetValue(target, value);
                }
            }
            return (TResult)target;
        }
        catch (MissingMethodException)
        {
            return default;
        }
    }
}
