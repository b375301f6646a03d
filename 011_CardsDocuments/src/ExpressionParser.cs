/*
 * Turns a LINQ predicate lambda into a flat list of QueryPropertyValue filter entries. The
 * GetExpression overloads recurse through AND and OR nodes, bracketing each pair of sides with
 * parenthesis markers. Each comparison or recognised method call becomes one entry through
 * Combine. The left side of an entry becomes a dotted member path using JSON property names. The
 * right side is evaluated at parse time from constants, captured variables and static members, and
 * a right side that names a lambda member is carried as a "NAME:"-prefixed string.
 */
using Cards.Documents.Linq;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Text.Json.Serialization;
using Calteto.Tools;

namespace Cards.Documents
{
    public class ExpressionParser
    {
        /// <summary>
        /// Each call builds a fresh DynamicQueryParameters, so the parser keeps no state between
        /// calls. Entries typed Join go to Joins, and all others go to PropertiesAndValues in the
        /// order the walk produced them.
        /// </summary>
        public DynamicQueryParameters<T> GetQueryParameters<T>(Expression<Func<T, bool>> exp)
        {
            var parameters = new DynamicQueryParameters<T>();

            // Returns null for a body that is neither a binary, a method call nor a bool member or
            // its negation, such as a negated comparison, and the foreach would then throw.
            var properties = GetExpression(exp.Body);
            foreach (var r in properties)
            {
                if (r.OperationType == OperationType.Join)
                {
                    parameters.Joins.Add(r);
                }
                else
                {
                    parameters.PropertiesAndValues.Add(r);
                }
            }

            return parameters;
        }

        /// <summary>
        /// Dispatches on node kind. A bare bool member such as x =&gt; x.Active becomes one Equals
        /// entry with right value true, which Combine stores as Value "True" with
        /// PropertyType.Bool. The negation x =&gt; !x.Active gives "False".
        /// </summary>
        private IEnumerable<QueryPropertyValue> GetExpression(Expression e)
        {
            return e switch
            {
                BinaryExpression be => GetExpression(be),
                MethodCallExpression mce => GetExpression(mce),
                MemberExpression me when me.Type == typeof(bool) => new List<QueryPropertyValue> { Combine(GetLeftExpression(me), OperationType.Equals, true) },
                UnaryExpression { NodeType: ExpressionType.Not, Operand: MemberExpression me } when me.Type == typeof(bool) => new List<QueryPropertyValue> { Combine(GetLeftExpression(me), OperationType.Equals, false) },
                _ => null
            };            
        }

        /// <summary>
        /// Yields at most one entry. For x =&gt; x.Name.Contains(s), the operation is Contains, the
        /// left is "Name" from the call's instance object, and the right is the current value of s.
        /// A method GetOperation does not recognise yields an empty list, so that condition adds
        /// nothing.
        /// </summary>
        private List<QueryPropertyValue> GetExpression(MethodCallExpression mce) 
        {
            List<QueryPropertyValue> ret = new List<QueryPropertyValue>();
            var op = GetOperation(mce);

            if (op != null)
            {
                var x = GetLeftExpression(mce);
                var y = GetRightExpression(mce);

                ret.Add(Combine(x, op.Value, y));
            }

            return ret;
        }

        private List<QueryPropertyValue> GetExpression(BinaryExpression be)
        {
            List<QueryPropertyValue> ret = new List<QueryPropertyValue>();

            var op = GetOperation(be);

            if (op != null)
            {
                // Both sides are walked recursively and enclosed in one pair of parentheses, so a
                // && (b || c) keeps its grouping in the flat list.
                if (op == OperationType.And && be.Left != null && be.Right != null)
                {
                    var ge1 = GetExpression(be.Left);
                    var ge2 = GetExpression(be.Right);

                    ret.OpenParenthesis();
                    ret.AddRange(ge1);
                    ret.And();
                    ret.AddRange(ge2);
                    ret.CloseParenthesis();
                }
                else if (op == OperationType.Or && be.Left != null && be.Right != null)
                {
                    var ge1 = GetExpression(be.Left);
                    var ge2 = GetExpression(be.Right);

                    ret.OpenParenthesis();
                    ret.AddRange(ge1);
                    ret.Or();
                    ret.AddRange(ge2);
                    ret.CloseParenthesis();
                }
                else
                {
                    // The operands are never swapped, so the member path has to be written on the
                    // left. For x => x.Total > limit, the entry is Total, GreaterThan and the
                    // current value of limit.
                    var name = GetLeft(be);
                    var val = GetRight(be);

                    ret.Add(Combine(name, op.Value, val));
                }
            }

            return ret;
        }

        /// <summary>
        /// Join entries keep the left member path in both PropertyName and Value, put the right
        /// side as text in ValueDesig, and are typed Array. Other entries take Value from
        /// GetRightValue but PropertyType from the raw right value. For example, an enum constant
        /// with numeric value 2 gives Value "2" and PropertyType.Number.
        /// </summary>
        public QueryPropertyValue Combine(string left, OperationType op, object right)
        {
            if (op == OperationType.Join)
            {
                return new QueryPropertyValue()
                {
                    PropertyName = left,
                    ValueDesig = GetRightStringValue(right),
                    Value = left,
                    PropertyType = PropertyType.Array,
                    OperationType = op
                };
            }
            else
            {
                return new QueryPropertyValue()
                {
                    PropertyName = left,
                    Value = GetRightValue(right),
                    PropertyType = GetJsonType(right),
                    OperationType = op
                };
            }
        }

        /// <summary>
        /// Gives the text form of a right-hand value. Enums become their Int32 number, DateTime
        /// uses the round-trip "o" format, and NAME: strings become null. Anything else uses
        /// ToString, so 5 gives "5".
        /// </summary>
        public string GetRightStringValue(object right)
        {
            if(right is Enum e)
            {
                return Convert.ToInt32(e).ToString();
            }
            else if (right is string s)
            {
                if (s.StartsWith("NAME:")) return null;
                return s;
            }
            else if (right is DateTime dt) return dt.ToString("o");
            else if (right == null) return null;
            else return right.ToString();
        }

        /// <summary>
        /// Matches GetRightStringValue except that a DateTime is returned unchanged. Date
        /// comparisons therefore keep a DateTime Value, while Join designators get text.
        /// </summary>
        public object GetRightValue(object right)
        {
            if (right is Enum e)
            {
                return Convert.ToInt32(e).ToString();
            }
            else if (right is string s)
            {
                if (s.StartsWith("NAME:")) return null;
                return s;
            }
            else if (right is DateTime dt)
            {
                return dt;
            }
            else if (right == null) return null;
            else return right.ToString();
        }

        private OperationType? GetOperation(Expression e)
        {
            return e switch
            {
                BinaryExpression be => GetOperation(be),
                MethodCallExpression mce => GetOperation(mce),
                _ => null
            };
        }
        
        /// <summary>
        /// Matches on method name plus declaring type. Only string.Contains, string.StartsWith and
        /// the LinqQueryExtensions marker methods count, so another type's Contains, such as
        /// List&lt;T&gt;.Contains, returns null.
        /// </summary>
        private OperationType? GetOperation(MethodCallExpression mce)
        {
            if(mce is MethodCallExpression m)
            {
                if (m.Method.Name == nameof(string.Contains) && m.Method.DeclaringType == typeof(string))
                {
                    return OperationType.Contains;
                }
                else if (m is MethodCallExpression sw && sw.Method.Name == nameof(string.StartsWith) && sw.Method.DeclaringType == typeof(string))
                {
                    return OperationType.StartsWith;
                }
                else if (m is MethodCallExpression j && j.Method.Name == nameof(LinqQueryExtensions.Join) && j.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.Join;
                }
                else if (m is MethodCallExpression ia && ia.Method.Name == nameof(LinqQueryExtensions.Is_Array) && ia.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsArray;
                }
                else if (m is MethodCallExpression ib && ib.Method.Name == nameof(LinqQueryExtensions.Is_Bool) && ib.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsBool;
                }
                else if (m is MethodCallExpression id && id.Method.Name == nameof(LinqQueryExtensions.Is_Defined) && id.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsDefined;
                }
                else if (m is MethodCallExpression nd && nd.Method.Name == nameof(LinqQueryExtensions.Not_Defined) && nd.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.NotDefined;
                }
                else if (m is MethodCallExpression iz && iz.Method.Name == nameof(LinqQueryExtensions.Is_Null) && iz.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsNull;
                }
                else if (m is MethodCallExpression nz && nz.Method.Name == nameof(LinqQueryExtensions.Not_Null) && nz.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.NotNull;
                }
                else if (m is MethodCallExpression n && n.Method.Name == nameof(LinqQueryExtensions.Is_Number) && n.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsNumber;
                }
                else if (m is MethodCallExpression o && o.Method.Name == nameof(LinqQueryExtensions.Is_Object) && o.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsObject;
                }
                else if (m is MethodCallExpression pt && pt.Method.Name == nameof(LinqQueryExtensions.Is_Primative) && pt.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsPrimative;
                }
                else if (m is MethodCallExpression s && s.Method.Name == nameof(LinqQueryExtensions.Is_String) && s.Method.DeclaringType == typeof(LinqQueryExtensions))
                {
                    return OperationType.IsString;
                }
            }

            return null;
        }
        
        /// <summary>
        /// The short-circuit and bitwise forms of AND and OR map to the same grouping, so &amp; and
        /// &amp;&amp; parse alike. Every other node type returns null.
        /// </summary>
        private OperationType? GetOperation(BinaryExpression b)
        {
            switch (b.NodeType)
            {
                case ExpressionType.Equal:
                    return OperationType.Equals;
                case ExpressionType.GreaterThan:
                    return OperationType.GreaterThan;
                case ExpressionType.GreaterThanOrEqual:
                    return OperationType.GreaterThanOrEqual;
                case ExpressionType.LessThan:
                    return OperationType.LessThan;
                case ExpressionType.LessThanOrEqual:
                    return OperationType.LessThanOrEqual;
                case ExpressionType.NotEqual:
                    return OperationType.NotEquals;
                case ExpressionType.And:
                    return OperationType.And;
                case ExpressionType.AndAlso:
                    return OperationType.And;
                case ExpressionType.OrElse:
                    return OperationType.Or;
                case ExpressionType.Or:
                    return OperationType.Or;

            }

            return null;
        }

        /// <summary>
        /// Among numeric types, only int, long, double, float and decimal count as Number, plus
        /// enums. Short, byte, Guid, null and anything else fall to Object. The NAME: arm has to
        /// come before the plain string arm because the first matching arm wins.
        /// </summary>
        private PropertyType GetJsonType(object value)
        {
            return value switch
            {
                int int32Value => PropertyType.Number,
                long int64Value => PropertyType.Number,
                double doubleValue => PropertyType.Number,
                float floatValue => PropertyType.Number,
                decimal decimalValue => PropertyType.Number,
                DateTime dateTimeValue => PropertyType.Date,
                bool boolValue => PropertyType.Bool,
                string nameValue when nameValue.StartsWith("NAME:") => PropertyType.Name,
                string stringValue => PropertyType.String,
                Enum enumerationValue => PropertyType.Number,
                null => PropertyType.Object,
                _ => PropertyType.Object
            };
        }

        private string GetLeft(BinaryExpression b)
        {
            return GetLeftExpression(b.Left);
        }

        private object GetRight(BinaryExpression b)
        {
            return GetRightExpression(b.Right);
        }

        /// <summary>
        /// Unwraps unary nodes, such as the Convert the compiler adds around enum or nullable
        /// operands. For calls, Join takes its second argument, and any other one-argument call
        /// takes its only argument, as in Contains(s). A call with more arguments, such as
        /// StartsWith(s, comparison), yields null.
        /// </summary>
        private object GetRightExpression(Expression b)
        {
            return b switch
            {
                ConstantExpression c => c.Value,
                MemberExpression me => GetValue(me),
                UnaryExpression ue => GetRightExpression(ue.Operand),
                MethodCallExpression mce => mce switch
                {
                    {Method.Name: "IsDefined", Method.DeclaringType: var t} when t == typeof(LinqQueryExtensions) => null,
                    {Method.Name: nameof(LinqQueryExtensions.Join), Method.DeclaringType: var t} when t == typeof(LinqQueryExtensions) => GetRightExpression(mce.Arguments[1]),
                    {Arguments.Count: 1} => GetRightExpression(mce.Arguments[0]),
                    _ => null
                },
                _ => null,
            };
        }

        /// <summary>
        /// LinqQueryExtensions calls are static, so the path is their first argument. Instance
        /// calls like Contains use the object they are called on. Convert nodes are stripped, which
        /// lets an enum comparison reach the member. Constants and other nodes give null.
        /// </summary>
        private string GetLeftExpression(Expression b)
        {
            switch (b)
            {
                case MemberExpression m when m.NodeType == ExpressionType.MemberAccess:
                    return MemberName(m);
                case MethodCallExpression mce:
                    if (mce.Method.DeclaringType == typeof(LinqQueryExtensions))
                    {
                        return GetLeftExpression(mce.Arguments[0]);
                    }
                    else
                    {
                        return GetLeftExpression(mce.Object);
                    }
                case UnaryExpression ue when ue.NodeType == ExpressionType.Convert:
                    return GetLeftExpression(ue.Operand);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads captured values by reflection: a closure field or property on a constant, a chain
        /// of these, or a static member read with a null target. A member rooted in the lambda
        /// parameter matches none of these and comes back as "NAME:" plus its path, e.g.
        /// "NAME:Customer". Field steps on a chain are read only when IsCaptured accepts the chain.
        /// </summary>
        private object GetValue(MemberExpression m)
        {
            return m switch
            {
            { Expression: ConstantExpression { Value: var value }, Member: FieldInfo info } => info.GetValue(value),
            { Expression: ConstantExpression { Value: var value }, Member: PropertyInfo info } => info.GetValue(value),
            { Member: PropertyInfo info, Expression: MemberExpression memberExpression } => info.GetValue(GetValue(memberExpression)),
            { Member: FieldInfo info, Expression: MemberExpression memberExpression } when IsCaptured(memberExpression) => info.GetValue(GetValue(memberExpression)),
            { Expression: null, Member: FieldInfo info } => info.GetValue(null),
            { Expression: null, Member: PropertyInfo info } => info.GetValue(null),
            { NodeType: ExpressionType.MemberAccess } => "NAME:" + MemberName(m),
            _ => null
            };
        }

        /// <summary>
        /// Returns true when a member chain bottoms out in a constant, as closures do, or in a
        /// static member with no instance. A chain starting at the lambda parameter gives false.
        /// </summary>
        private static bool IsCaptured(Expression e) => e switch
        {
            ConstantExpression => true,
            MemberExpression { Expression: var inner } => inner == null || IsCaptured(inner),
            _ => false
        };

        /// <summary>
        /// Builds the dotted path from the parameter outward, so x.Customer.Name gives
        /// "Customer.Name", with each step named by ExtractPropertyName. A root that is neither the
        /// parameter nor a member, such as a cast, matches no arm, and the switch expression throws
        /// SwitchExpressionException.
        /// </summary>
        private string MemberName(MemberExpression me)
        {
            var e = me.Expression;
            var mem = me.Member;

            return (e, mem) switch
            {
                (ParameterExpression, not null) => ExtractPropertyName(mem),
                (MemberExpression memberExpression, not null) => MemberName(memberExpression) + "." + ExtractPropertyName(mem)
            };
        }

        /// <summary>
        /// Prefers a System.Text.Json JsonPropertyName with a non-empty name, so filters use
        /// serialized names. Otherwise it falls back to the CLR member name.
        /// </summary>
        private string ExtractPropertyName(MemberInfo mem)
        {
            var jpn = mem?.GetCustomAttribute<JsonPropertyNameAttribute>();
            if (jpn != null && jpn.Name.NotEmpty()) return jpn.Name;

            return mem?.Name;
        }
    }
}
