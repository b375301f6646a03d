/*
 * Builds LINQ expressions from QueryPropertyValue conditions and tests documents against them.
 * FilterPass compiles the lambda made by BuildLambda and runs it on one document. AddMissingAnds
 * normalises a condition list by wrapping it in parentheses and inserting And entries between
 * neighbours. AsExpression picks a builder by operation type. Each builder starts from a property
 * or field read on the given parameter and compares it with the condition's constant value.
 */
using Cards.Builder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Cards.Documents.QueryBuilder {
    public static partial class DynamicQueryParametersFilter {
        public static bool FilterPass(this DynamicQueryParameters qp, object doc) {
            // The lambda is rebuilt and compiled on every call. A doc of the wrong type makes
            // DynamicInvoke throw ArgumentException, and a null or non-bool result counts as false
            // through the as bool? == true test.
            return qp.BuildLambda().Compile().DynamicInvoke(doc) as bool? == true;
        }

        /// <summary>
        /// Null or empty input returns an empty list with no parentheses. Otherwise, for items A
        /// and B where B is andable and A counts as andable-prev, the result is open-paren, A, And,
        /// B, close-paren.
        /// </summary>
        public static IList<QueryPropertyValue> AddMissingAnds(this IList<QueryPropertyValue> items) {
            List<QueryPropertyValue> results = new List<QueryPropertyValue>();
            if (items != null) {
                IList<QueryPropertyValue> props = items;
                if (props.Count > 0) {
                    // For the first item prev is still null, so IsAndablePrev decides that case
                    // with a null receiver.
                    QueryPropertyValue prev = null!;
                    results.OpenParenthesis();
                    foreach (QueryPropertyValue prop in props) {
                        if (prop.IsAndable() == true && prev.IsAndablePrev() == true) {
                            results.And();
                        }
                        results.Add(prop);
                        prev = prop;
                    }
                    results.CloseParenthesis();
                }
            }
            return results;
        }

        /// <summary>
        /// Returns null instead of throwing for a null list, an empty list, or an index below 0 or
        /// at Count or above, so neighbour lookups at -1 or Count need no checks.
        /// </summary>
        public static QueryPropertyValue ItemAt(this IList<QueryPropertyValue> items, int index) {
            if (items == null) {
                return null;
            }
            if (items.Count == 0) {
                return null;
            }
            if (index < 0) {
                return null;
            }
            if (index >= items.Count) {
                return null;
            }
            return items[index];
        }

        public static Expression AsExpression(this QueryPropertyValue v, Expression parameter, QueryPropertyValue prev, QueryPropertyValue next) {
            return v.AsExpression(parameter);
        }

        public static Expression AsExpression(this QueryPropertyValue v, Expression parameter) {
            switch (v.OperationType) {
                case OperationType.Equals:
                    return v.Equal(parameter);
                case OperationType.Contains:
                    return v.Contains(parameter);
                case OperationType.NotContains:
                    return v.NotContains(parameter);
                case OperationType.StartsWith:
                    return v.StartsWith(parameter);
                case OperationType.And:
                    return v.And(parameter);
            }
            // Operation types not listed, such as NotEquals or GreaterThan, throw here.
            throw new SwitchExpressionException(v.OperationType);
        }

        public static Expression Property(this QueryPropertyValue v, Expression parameter) {
            // Looks up a property or field by this name on the parameter's static type and throws
            // ArgumentException when neither exists.
            return Expression.PropertyOrField(parameter, v.PropertyName);
        }

        public static Expression Equal(this QueryPropertyValue v, Expression parameter) {
            return Expression.Equal(v.Property(parameter), Expression.Constant(v.Value));
        }

        public static Expression And(this QueryPropertyValue v, Expression parameter) {
            return Expression.Equal(v.Property(parameter), Expression.Constant(v.Value));
        }

        public static Expression Contains(this QueryPropertyValue v, Expression parameter) {
            // The property must be a string and Value must be a string constant, or
            // Expression.Call throws ArgumentException. With OrdinalIgnoreCase, "Card" matches
            // both "ar" and "AR". A null property value throws when the compiled lambda runs.
            MethodInfo m = typeof(string).GetMethod("Contains", new[] { typeof(string), typeof(StringComparison) });
            return Expression.Call(v.Property(parameter), m, Expression.Constant(v.Value), Expression.Constant(StringComparison.OrdinalIgnoreCase));
        }

        public static Expression NotContains(this QueryPropertyValue v, Expression parameter) {
            // Negates the Contains call, so the same string requirements apply.
            return Expression.Not(v.Contains(parameter));
        }

        public static Expression StartsWith(this QueryPropertyValue v, Expression parameter) {
            // Uses the same case-insensitive overload, so "Cards" starts with "car".
            MethodInfo m = typeof(string).GetMethod("StartsWith", new[] { typeof(string), typeof(StringComparison) });
            return Expression.Call(v.Property(parameter), m, Expression.Constant(v.Value), Expression.Constant(StringComparison.OrdinalIgnoreCase));
        }

        public static Expression NotStartsWith(this QueryPropertyValue v, Expression parameter) {
            return Expression.Not(v.StartsWith(parameter));
        }
    }
}
