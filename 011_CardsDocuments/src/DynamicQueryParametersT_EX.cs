/*
 * Builds query descriptions fluently: each extension method appends a QueryPropertyValue (property
 * name, value, operation and value kind) to a DynamicQueryParameters<T>, or sets its ordering,
 * selected properties, limit or joins, and returns the same instance so calls chain. Property
 * names reach the query by three routes: string names resolved by reflection to their JSON name,
 * string names only checked for existence and kept as typed, and lambda selectors reduced to a
 * JSON name and checked against the property's type. Conditions are stored in call order, so Or,
 * And and the parenthesis methods act at the point in the chain where they are called.
 */
using System.Text.Json.Serialization;
using Calteto.Tools;
using System.Linq.Expressions;
using System.Reflection;
using System.Collections;
using System.Linq;

namespace Cards.Documents {
    /// <summary>
    /// Methods that look up a property fail quietly: when the name is unknown, the getter is not
    /// public or the type does not fit, nothing is added and the instance comes back unchanged.
    /// Selector-based overloads throw ArgumentException when the lambda is not a plain property
    /// access.
    /// </summary>
    public static class DynamicQueryParametersT_EX {
        /// <summary>
        /// Delegates to DynamicQueryParametersEX on the condition list, so the connector lands
        /// after the last condition added; place it between two conditions, e.g.
        /// p.Add(a).Or().Add(b).
        /// </summary>
        public static DynamicQueryParameters<T> Or<T>(this DynamicQueryParameters<T> p) {
            DynamicQueryParametersEX.Or(p.PropertiesAndValues);
            return p;
        }
        /// <summary>
        /// Same as Or, but appends an And connector at the current end of the condition list.
        /// </summary>
        public static DynamicQueryParameters<T> And<T>(this DynamicQueryParameters<T> p) {
            DynamicQueryParametersEX.And(p.PropertiesAndValues);
            return p;
        }

        /// <summary>
        /// Turns a day-level DateRange into half-open bounds on the property. Times of day are
        /// dropped, and the upper bound is midnight of the following day, so the whole last day
        /// matches. A null range, or one whose HasValue is false, adds nothing.
        /// </summary>
        public static DynamicQueryParameters<T> AddDate<T>(this DynamicQueryParameters<T> qb, Expression<Func<T, DateTime?>> property, DateRange date) {
            if (date == null || !date.HasValue) { return qb; }
            if (date.HasBoth) {
                // Trace: a start at 15:30 on day A and an end at 08:00 on day B become >= A 00:00
                // and < (B+1) 00:00. The selector returns DateTime?, so a plain DateTime property
                // arrives wrapped in a conversion that ExtractPropertyName<T,PType> unwraps, and
                // DateTime? is assignable from DateTime, so the type check passes.
                qb.AddGTE(property, date.Start!.Value.Date);
                qb.AddLT(property, date.End!.Value.Date.AddDays(1));
                return qb;
            }
            // With a single end, Start is preferred; End! is read only when Start is null.
            var singleEnd = date.Start ?? date.End!.Value;
            var dt = singleEnd.Date;
            // Type decides what the single day means: FROM keeps that day and everything after, TO
            // keeps everything up to the end of that day, and any other value matches just that
            // one day.
            switch (date.Type) {
                case DateRangeType.FROM:
                    qb.AddGTE(property, dt);
                    break;
                case DateRangeType.TO:
                    qb.AddLT(property, dt.AddDays(1));
                    break;
                default:
                    // Both bounds are appended back to back with no Or or And call, exactly as in
                    // the HasBoth branch.
                    qb
                        .AddGTE(property, dt)
                        .AddLT(property, dt.AddDays(1));
                    break;
            }
            return qb;
        }

        /// <summary>
        /// Appends a group-opening marker at the current end of the condition list, e.g.
        /// a.And().OpenParenthesis().Add(b).Or().Add(c).CloseParenthesis(). Nothing here checks
        /// that opening and closing calls are balanced.
        /// </summary>
        public static DynamicQueryParameters<T> OpenParenthesis<T>(this DynamicQueryParameters<T> p) {
            DynamicQueryParametersEX.OpenParenthesis(p.PropertiesAndValues);
            return p;
        }
        public static DynamicQueryParameters<T> CloseParenthesis<T>(this DynamicQueryParameters<T> p) {
            DynamicQueryParametersEX.CloseParenthesis(p.PropertiesAndValues);
            return p;
        }

        /// <summary>
        /// Formats the date in the round-trip ISO 8601 pattern and stores it as text. The property name is
        /// stored exactly as given and is neither checked against T nor mapped to its JSON name.
        /// </summary>
        public static DynamicQueryParameters<T> AddDate<T>(this DynamicQueryParameters<T> p, string property, DateTime value, OperationType optype = OperationType.Equals) {
            // The "o" pattern keeps the DateTime's Kind: Utc values end in Z, Local values carry
            // an offset, and Unspecified values carry neither.
            string val = value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                Value = val,
                PropertyType = PropertyType.Date,
                OperationType = optype
            });
            return p;
        }
        /// <summary>
        /// Parses a predicate over a second type J with a fresh ExpressionParser, then stamps desig
        /// onto both the property alias and the value alias of every parsed condition before
        /// appending it. Unlike Add&lt;T&gt;(exp), qp.Joins is not copied over.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T, J>(this DynamicQueryParameters<T> p, string desig, Expression<Func<J, bool>> exp) {
            ExpressionParser parser = new ExpressionParser();
            DynamicQueryParameters<J> qp = parser.GetQueryParameters<J>(exp);
            foreach(QueryPropertyValue qpv in qp.PropertiesAndValues) {
                qpv.PropertyDesig = desig;
                qpv.ValueDesig = desig;
                p.Add(qpv);
            }
            return p;
        }

        /// <summary>
        /// Parses a predicate over T and passes its joins, then its conditions, to p.AddRange. They
        /// follow whatever p already holds, and this method inserts no connector between the old
        /// and new entries.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, Expression<Func<T, bool>> exp) {
            ExpressionParser parser = new ExpressionParser();
            DynamicQueryParameters<T> qp = parser.GetQueryParameters<T>(exp);
            p.AddRange(qp.Joins);
            p.AddRange(qp.PropertiesAndValues);
            return p;
        }

        /// <summary>
        /// Starts a chain from a lambda, e.g. expr.AsQuery().OrderBy("Name"); the instance returned
        /// is the one the parser built.
        /// </summary>
        public static DynamicQueryParameters<T> AsQuery<T>(this Expression<Func<T, bool>> exp) {
            ExpressionParser parser = new ExpressionParser();
            return parser.GetQueryParameters<T>(exp);
        }

        /// <summary>
        /// Each name is resolved like OrderBy(string): the C# property name goes in and its JSON
        /// name is what gets recorded.
        /// </summary>
        public static DynamicQueryParameters<T> Select<T>(this DynamicQueryParameters<T> p, params string[] properties) {
            foreach (string property in properties) {
                var desc = GetPropertyName<T>(property);
                p.SelectProperties.SafeAdd(desc!);
            }
            return p;
        }

        /// <summary>
        /// Resolves a C# property name to the name the query uses: a property Total marked
        /// [JsonPropertyName("total")] is sorted by "total". Unknown names, and properties whose
        /// getter is not public, add no sort key. Repeated calls append further sort keys in call
        /// order.
        /// </summary>
        public static DynamicQueryParameters<T> OrderBy<T>(this DynamicQueryParameters<T> p, string property) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                OrderByProperty order = new OrderByProperty(desc, SortDirection.Ascending);
                p.OrderBy.Add(order);
            }
            return p;
        }

        public static DynamicQueryParameters<T> OrderByDescending<T>(this DynamicQueryParameters<T> p, string property) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                OrderByProperty order = new OrderByProperty(desc, SortDirection.Descending);
                p.OrderBy.Add(order);
            }
            return p;
        }

        /// <summary>
        /// Lambda variant: the name comes from the selector (its JSON name if attributed) and must
        /// match a property of T with a public getter whose type is assignable to TProp. x =&gt;
        /// (object)x.Count also works, because the boxing conversion is unwrapped and object
        /// accepts any property type.
        /// </summary>
        public static DynamicQueryParameters<T> OrderBy<T, TProp>(this DynamicQueryParameters<T> p, Expression<Func<T, TProp>> propertyExp) {
            var pname = ExtractPropertyName<T, TProp>(propertyExp);
            if (JsonPropertyExistsAndIs<T, TProp>(pname)) {
                OrderByProperty order = new OrderByProperty(pname, SortDirection.Ascending);
                p.OrderBy.Add(order);
            }
            return p;
        }

        public static DynamicQueryParameters<T> OrderByDescending<T, TProp>(this DynamicQueryParameters<T> p, Expression<Func<T, TProp>> propertyExp) {
            var pname = ExtractPropertyName<T, TProp>(propertyExp);
            if (JsonPropertyExistsAndIs<T, TProp>(pname)) {
                OrderByProperty order = new OrderByProperty(pname, SortDirection.Descending);
                p.OrderBy.Add(order);
            }
            return p;
        }

        /// <summary>
        /// Overwrites any earlier limit. The number is not checked here, so zero or negative values
        /// are stored as given.
        /// </summary>
        public static DynamicQueryParameters<T> Take<T>(this DynamicQueryParameters<T> p, int quantity) {
            p.Take = quantity;
            return p;
        }

        /// <summary>
        /// Compares as a string. The stored name is the JSON name, e.g. Add("Total", "5") on a
        /// property renamed "total" records "total"; an unknown name adds nothing.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, string value, OperationType optype = OperationType.Equals) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                p.Add(new QueryPropertyValue {
                    PropertyName = desc,
                    Value = value,
                    PropertyType = PropertyType.String,
                    OperationType = optype
                });
            }
            return p;
        }

        /// <summary>
        /// Same as the string overload, but desig fills both PropertyDesig and ValueDesig, the same
        /// kind of alias that Join records as its ValueDesig.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, string desig, string value, OperationType optype = OperationType.Equals) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                p.Add(new QueryPropertyValue {
                    PropertyName = desc,
                    PropertyDesig = desig,
                    Value = value,
                    ValueDesig = desig,
                    PropertyType = PropertyType.String,
                    OperationType = optype
                });
            }
            return p;
        }


        /// <summary>
        /// Unlike the other selector overloads, this one keeps the C# member name rather than the
        /// JSON name and checks it with PropertyExists. A value-type property such as x =&gt;
        /// x.Count reaches Func&lt;T, object&gt; wrapped in a boxing conversion, which
        /// ExtractPropertyName&lt;T&gt; does not unwrap, so that call throws ArgumentException.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p,
                    Expression<Func<T, object>> propertyExp, string value, OperationType optype = OperationType.Equals) {
            var prop = ExtractPropertyName<T>(propertyExp);
            if (PropertyExists<T>(prop)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = prop,
                    Value = value,
                    PropertyType = PropertyType.String,
                    OperationType = optype
                });
            }
            return p;
        }
        /// <summary>
        /// Returns the called method's name when the operand is a method call. Otherwise it casts
        /// the operand to MemberExpression, which throws InvalidCastException for any other kind of
        /// operand.
        /// </summary>
        private static string? GetMemberName(UnaryExpression unaryExpression) {
            if (unaryExpression.Operand is MethodCallExpression) {
                var methodExp = (MethodCallExpression)unaryExpression.Operand;
                return methodExp.Method.Name;
            }
            return ((MemberExpression)unaryExpression.Operand).Member.Name;
        }
        /// <summary>
        /// DateTime comparison by C# name: the value is written in the invariant round-trip
        /// pattern, the name is mapped to its JSON form, and nothing is added when the property is
        /// not found.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, DateTime value, OperationType optype = OperationType.Equals) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                string val = value.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
                p.Add(new QueryPropertyValue {
                    PropertyName = desc,
                    Value = val,
                    PropertyType = PropertyType.Date,
                    OperationType = optype
                });
            }
            return p;
        }
        /// <summary>
        /// Type.GetProperty finds public properties by exact, case-sensitive name. The getter check
        /// also rejects a public property whose get accessor is private, e.g. public int X {
        /// private get; set; }.
        /// </summary>
        public static bool PropertyExists<T>(string propertyName) {
            PropertyInfo info = typeof(T).GetProperty(propertyName);
            return (info != null) && info.GetGetMethod(true).IsPublic;
        }

        /// <summary>
        /// Same lookup as PropertyExists, but returns the name to record: the JsonPropertyName
        /// value when present, otherwise the C# name. Null means the property was not accepted.
        /// </summary>
        public static string? GetPropertyName<T>(string propertyName) {
            PropertyInfo info = typeof(T).GetProperty(propertyName);
            if ((info != null) && info.GetGetMethod(true).IsPublic)
                return info.ExtractPropertyName();
            return null;
        }


        public static bool PropertyExistsAndIs<T, I>(string propertyName) {
            PropertyInfo info = typeof(T).GetProperty(propertyName);
            return (info != null) && typeof(I).IsAssignableFrom(info.PropertyType) && info.GetGetMethod(true).IsPublic;
        }

        /// <summary>
        /// Matches by JSON name, which suits the names produced by
        /// ExtractPropertyName&lt;T,PType&gt;; it scans every public property of T and succeeds on
        /// the first match. A property Total marked [JsonPropertyName("total")] is found by
        /// "total", not by "Total". The null-conditional on the getter means a write-only property
        /// simply does not match.
        /// </summary>
        private static bool JsonPropertyExistsAndIs<T, I>(string jsonName) {
            return typeof(T).GetProperties().Any(info => info.ExtractPropertyName() == jsonName
                && typeof(I).IsAssignableFrom(info.PropertyType) && info.GetGetMethod(true)?.IsPublic == true);
        }

        /// <summary>
        /// Contains condition on a C# name mapped to its JSON name. PropertyType is not set, so it
        /// keeps the enum's default value.
        /// </summary>
        public static DynamicQueryParameters<T> Contains<T>(this DynamicQueryParameters<T> p, string property, string value) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                p.Add(new QueryPropertyValue {
                    PropertyName = desc,
                    Value = value,
                    OperationType = OperationType.Contains
                });
            }
            return p;
        }


        /// <summary>
        /// Selector variant: the property's type must be assignable to string, and the recorded
        /// name is its JSON name.
        /// </summary>
        public static DynamicQueryParameters<T> Contains<T>(this DynamicQueryParameters<T> p, Expression<Func<T, string>> propertyExpression, string value) {
            var prop = ExtractPropertyName<T, string>(propertyExpression);
            if (JsonPropertyExistsAndIs<T, string>(prop)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = prop,
                    Value = value,
                    OperationType = OperationType.Contains
                });
            }
            return p;
        }

        /// <summary>
        /// The argument order is values first, then the property name. The name is resolved to its
        /// JSON form, and the whole sequence goes into Values rather than Value.
        /// </summary>
        public static DynamicQueryParameters<T> ArrayContains<T>(this DynamicQueryParameters<T> p, IEnumerable<string> values, string property) {
            var desc = GetPropertyName<T>(property);
            if (desc != null) {
                p.Add(new QueryPropertyValue {
                    PropertyName = desc,
                    Values = values,
                    OperationType = OperationType.ArrayContains,
                    PropertyType = PropertyType.Array
                });
            }
            return p;
        }

        /// <summary>
        /// TProp is both the element type of values and the selected property's type, e.g. string
        /// values with x =&gt; x.Status. Cast&lt;object&gt;() wraps values lazily instead of
        /// enumerating it here.
        /// </summary>
        public static DynamicQueryParameters<T> ArrayContains<T, TProp>(this DynamicQueryParameters<T> p, IEnumerable<TProp> values, Expression<Func<T, TProp>> propertyExp) {
            var pname = ExtractPropertyName<T, TProp>(propertyExp);
            if (JsonPropertyExistsAndIs<T, TProp>(pname)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = pname,
                    Values = values.Cast<object>(),
                    OperationType = OperationType.ArrayContains,
                    PropertyType = PropertyType.Array
                });
            }
            return p;
        }

        /// <summary>
        /// Single-value form: the C# name is checked and stored exactly as given, not mapped to
        /// JSON. PropertyType is String because one string is compared instead of a list.
        /// </summary>
        public static DynamicQueryParameters<T> ArrayContains<T>(this DynamicQueryParameters<T> p, string arrayProperty, string value) {
            if (PropertyExists<T>(arrayProperty)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = arrayProperty,
                    Value = value,
                    OperationType = OperationType.ArrayContains,
                    PropertyType = PropertyType.String
                });
            }
            return p;
        }

        /// <summary>
        /// Checked with PropertyExists and stored as the given C# name, whereas
        /// ArrayContains(values, property) records the JSON name.
        /// </summary>
        public static DynamicQueryParameters<T> NotArrayContains<T>(this DynamicQueryParameters<T> p, IEnumerable<string> values, string property) {
            if (PropertyExists<T>(property)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Values = values,
                    OperationType = OperationType.NotArrayContains,
                    PropertyType = PropertyType.Array
                });
            }
            return p;
        }

        /// <summary>
        /// Same naming rule as NotArrayContains: the C# name is checked and stored unchanged.
        /// PropertyType is left at its default.
        /// </summary>
        public static DynamicQueryParameters<T> NotContains<T>(this DynamicQueryParameters<T> p, string property, string value) {
            if (PropertyExists<T>(property)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = value,
                    OperationType = OperationType.NotContains
                });
            }
            return p;
        }

        /// <summary>
        /// The int itself goes into Value, whereas the long, float, double, decimal and bool
        /// overloads store text. The name is checked and kept as given.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, int value, OperationType optype = OperationType.Equals) {
            if (PropertyExists<T>(property)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = value,
                    PropertyType = PropertyType.Number,
                    OperationType = optype
                });
            }
            return p;
        }

        /// <summary>
        /// Shared path for AddGTE, AddGT, AddLTE and AddLT: the name is the selector's JSON name,
        /// and the value kind comes from the runtime type of value. For example, Add(x =&gt;
        /// x.Count, 3) gives Number and Add(x =&gt; x.Created, someDateTime) gives Date. A null
        /// value maps to Object.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T, PType>(this DynamicQueryParameters<T> p,
                    Expression<Func<T, PType>> propertyExp, PType value, OperationType optype = OperationType.Equals) {
            var prop = ExtractPropertyName<T, PType>(propertyExp);
            if (JsonPropertyExistsAndIs<T, PType>(prop)) {
                p.Add(new QueryPropertyValue {
                    PropertyName = prop,
                    Value = value!,
                    PropertyType = GetJsonType(value!),
                    OperationType = optype
                });
            }
            return p;
        }

        public static DynamicQueryParameters<T> Or<T, PType>(this DynamicQueryParameters<T> p,
                   Expression<Func<T, PType>> propertyExp, PType value, OperationType optype = OperationType.Equals) {
            var prop = ExtractPropertyName<T, PType>(propertyExp);
            if (JsonPropertyExistsAndIs<T, PType>(prop)) {
                // The Or connector is appended only after the property check passes, so a rejected
                // property leaves neither a stray connector nor a condition.
                p.Or();
                p.Add(new QueryPropertyValue {
                    PropertyName = prop,
                    Value = value!,
                    PropertyType = GetJsonType(value!),
                    OperationType = optype
                });
            }
            return p;
        }

        /// <summary>
        /// AddGTE, AddGT, AddLTE and AddLT only fix the operation and forward to
        /// Add&lt;T,PType&gt;, so they share its naming, type check and value-kind rules.
        /// </summary>
        public static DynamicQueryParameters<T> AddGTE<T, PType>(this DynamicQueryParameters<T> p,
                   Expression<Func<T, PType>> propertyExp, PType value) {
            return p.Add(propertyExp, value, OperationType.GreaterThanOrEqual);
        }

        public static DynamicQueryParameters<T> AddGT<T, PType>(this DynamicQueryParameters<T> p,
                   Expression<Func<T, PType>> propertyExp, PType value) {
            return p.Add(propertyExp, value, OperationType.GreaterThan);
        }

        public static DynamicQueryParameters<T> AddLTE<T, PType>(this DynamicQueryParameters<T> p,
                   Expression<Func<T, PType>> propertyExp, PType value) {
            return p.Add(propertyExp, value, OperationType.LessThanOrEqual);
        }

        public static DynamicQueryParameters<T> AddLT<T, PType>(this DynamicQueryParameters<T> p,
                   Expression<Func<T, PType>> propertyExp, PType value) {
            return p.Add(propertyExp, value, OperationType.LessThan);
        }

        /// <summary>
        /// Matches on the boxed runtime type. A null value, or any type not listed (short, byte,
        /// Guid, an enum, a class), falls to Object. A nullable such as int? holding a value boxes
        /// as int, so it maps to Number.
        /// </summary>
        public static PropertyType GetJsonType(this object value) {
            return value switch {
                int => PropertyType.Number,
                long => PropertyType.Number,
                double => PropertyType.Number,
                float => PropertyType.Number,
                decimal => PropertyType.Number,
                DateTime => PropertyType.Date,
                DateRange => PropertyType.Date,
                bool => PropertyType.Bool,
                string => PropertyType.String,
                _ => PropertyType.Object
            };
        }

        /// <summary>
        /// Stores the long as text from ToString(), e.g. 1234567890123 becomes "1234567890123"; the
        /// name is checked and kept as given.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, long value, OperationType optype = OperationType.Equals) {
            if (PropertyExists<T>(property)) {
                string val = value.ToString();
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = val,
                    PropertyType = PropertyType.Number,
                    OperationType = optype
                });
            }
            return p;
        }

        /// <summary>
        /// Rounds before formatting. Math.Round works on the value widened to double, and
        /// roundDigits outside 0 to 15 makes it throw ArgumentOutOfRangeException. With the default
        /// 5 digits, 2.718281f becomes "2.71828" in a culture that uses '.' as the decimal
        /// separator. Because optype comes after roundDigits, changing the operation needs
        /// roundDigits supplied or optype named.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, float value, int roundDigits = 5, OperationType optype = OperationType.Equals) {
            if (PropertyExists<T>(property)) {
                string val = Math.Round(value, roundDigits).ToString();
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = val,
                    PropertyType = PropertyType.Number,
                    OperationType = optype
                });
            }
            return p;
        }
        /// <summary>
        /// Same as the float overload, but rounds with RoundTo; ToString() here, as in the other
        /// numeric overloads, uses the current culture, while the date overloads use the invariant
        /// one.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, double value, int roundDigits = 5, OperationType optype = OperationType.Equals) {
            if (PropertyExists<T>(property)) {
                string val = value.RoundTo(roundDigits).ToString();
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = val,
                    PropertyType = PropertyType.Number,
                    OperationType = optype
                });
            }
            return p;
        }
        /// <summary>
        /// Decimal counterpart of the double overload: the value is rounded with RoundTo, turned
        /// into text, and the name is checked and kept as given.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, decimal value, int roundDigits = 5, OperationType optype = OperationType.Equals) {
            if (PropertyExists<T>(property)) {
                string val = value.RoundTo(roundDigits).ToString();
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = val,
                    PropertyType = PropertyType.Number,
                    OperationType = optype
                });
            }
            return p;
        }

        /// <summary>
        /// bool.ToString() produces the capitalised text "True" or "False", which is what gets
        /// stored.
        /// </summary>
        public static DynamicQueryParameters<T> Add<T>(this DynamicQueryParameters<T> p, string property, bool value, OperationType optype = OperationType.Equals) {
            if (PropertyExists<T>(property)) {
                string val = value.ToString();
                p.Add(new QueryPropertyValue {
                    PropertyName = property,
                    Value = val,
                    PropertyType = PropertyType.Bool,
                    OperationType = optype
                });
            }
            return p;
        }

        /// <summary>
        /// This and the type tests that follow take the name exactly as given, with no reflection
        /// check, so any string is accepted whether or not T declares it. No value is set, and
        /// PropertyType is Name.
        /// </summary>
        public static DynamicQueryParameters<T> IsDefined<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsDefined
            });
            return p;
        }

        public static DynamicQueryParameters<T> NotDefined<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotDefined
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsNull<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsNull
            });
            return p;
        }

        /// <summary>
        /// Unlike the neighbouring tests, NotNull leaves PropertyType at its default instead of
        /// Name.
        /// </summary>
        public static DynamicQueryParameters<T> NotNull<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                OperationType = OperationType.NotNull
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsObject<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsObject
            });
            return p;
        }

        public static DynamicQueryParameters<T> NotObject<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotObject
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsPrimative<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsPrimative
            });
            return p;
        }

        public static DynamicQueryParameters<T> NotPrimative<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotPrimative
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsNumber<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsNumber
            });
            return p;
        }

        public static DynamicQueryParameters<T> NotNumber<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotNumber
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsArray<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsArray
            });
            return p;
        }

        public static DynamicQueryParameters<T> NotArray<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotArray
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsBool<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsBool
            });
            return p;
        }

        /// <summary>
        /// Adds to p.Joins with SafeAdd instead of to the condition list. The property name is also
        /// copied into Value, and valuedesig becomes the ValueDesig alias, the same field the desig
        /// overloads of Add fill in.
        /// </summary>
        public static DynamicQueryParameters<T> Join<T>(this DynamicQueryParameters<T> p, string property, string valuedesig) {
            p.Joins.SafeAdd(new QueryPropertyValue {
                PropertyName = property,
                Value = property,
                ValueDesig = valuedesig,
                PropertyType = PropertyType.Array,
                OperationType = OperationType.Join
            });
            return p;
        }

        /// <summary>
        /// Works on the non-generic DynamicQueryParameters and returns that type, so the result
        /// carries no T.
        /// </summary>
        public static DynamicQueryParameters AndNotBool(this DynamicQueryParameters p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotBool
            });
            return p;
        }

        public static DynamicQueryParameters<T> IsString<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.IsString
            });
            return p;
        }

        public static DynamicQueryParameters<T> NotString<T>(this DynamicQueryParameters<T> p, string property) {
            p.Add(new QueryPropertyValue {
                PropertyName = property,
                PropertyType = PropertyType.Name,
                OperationType = OperationType.NotString
            });
            return p;
        }

        /// <summary>
        /// Accepts only a direct member access: x =&gt; x.Name passes, while a value-type property
        /// arrives as a boxing conversion and is rejected here. The DeclaringType test rejects
        /// nested access such as x =&gt; x.Owner.Name unless the owner's type is T or a base of T.
        /// It returns the C# member name and ignores any JsonPropertyName attribute.
        /// </summary>
        private static string ExtractPropertyName<T>(Expression<Func<T, object>> propertyExpresssion) {
            if (propertyExpresssion is null) {
                throw new ArgumentNullException(nameof(propertyExpresssion));
            }
            var mem = propertyExpresssion.Body as MemberExpression;
            if (mem is null) {
                throw new ArgumentException("The expression is not a member access expression.", nameof(propertyExpresssion));
            }
            if (mem.Member is not PropertyInfo property) {
                throw new ArgumentException("The member access expression does not access a property.", nameof(propertyExpresssion));
            }
            if (!property.DeclaringType.IsAssignableFrom(typeof(T))) {
                throw new ArgumentException("The referenced property belongs to a different type.", nameof(propertyExpresssion));
            }
            // GetGetMethod(true) also returns non-public getters, so a private getter passes this
            // check; in the object-selector Add, PropertyExists then applies the public-getter
            // rule.
            var getMethod = property.GetGetMethod(true);
            if (getMethod is null) {
                throw new ArgumentException("The referenced property does not have a get method.", nameof(propertyExpresssion));
            }
            if (getMethod.IsStatic) {
                throw new ArgumentException("The referenced property is a static property.", nameof(propertyExpresssion));
            }
            return mem.Member.Name;
        }

        /// <summary>
        /// Same checks as the object version, plus one unwrap: when the body is a unary expression
        /// over a member, such as the conversion in x =&gt; (object)x.Count or int to int?, the
        /// inner member is used. Only one level is peeled. The result is the JSON name from
        /// ExtractPropertyName(MemberInfo).
        /// </summary>
        private static string ExtractPropertyName<T, PType>(Expression<Func<T, PType>> propertyExpresssion) {
            if (propertyExpresssion is null) {
                throw new ArgumentNullException(nameof(propertyExpresssion));
            }
            MemberExpression mem = null;
            if (propertyExpresssion.Body is UnaryExpression uni) {
                if (uni.Operand is MemberExpression unimem) {
                    mem = unimem;
                }
            }
            if (mem is null) {
                mem = propertyExpresssion.Body as MemberExpression;
            }
            if (mem is null) {
                throw new ArgumentException("The expression is not a member access expression.", nameof(propertyExpresssion));
            }
            if (mem.Member is not PropertyInfo property) {
                throw new ArgumentException("The member access expression does not access a property.", nameof(propertyExpresssion));
            }
            // A property inherited from a base class B passes, because B is assignable from T; a
            // property of an unrelated type reached through a chain fails.
            if (!property.DeclaringType.IsAssignableFrom(typeof(T))) {
                throw new ArgumentException("The referenced property belongs to a different type.", nameof(propertyExpresssion));
            }
            var getMethod = property.GetGetMethod(true);
            if (getMethod is null) {
                throw new ArgumentException("The referenced property does not have a get method.", nameof(propertyExpresssion));
            }
            if (getMethod.IsStatic) {
                throw new ArgumentException("The referenced property is a static property.", nameof(propertyExpresssion));
            }
            return mem.Member.ExtractPropertyName();
        }

        /// <summary>
        /// Prefers the JsonPropertyName attribute's name when it passes NotEmpty, otherwise the
        /// member's own name; a null member yields null. Thus [JsonPropertyName("total")] decimal
        /// Total gives "total", and an unattributed Total gives "Total".
        /// </summary>
        public static string? ExtractPropertyName(this MemberInfo mem) {
            var propname = mem?.GetCustomAttribute<JsonPropertyNameAttribute>();
            if (propname is not null && propname.Name.NotEmpty()) {
                return propname.Name;
            }
            return mem?.Name;
        }
    }
}
