/*
 * Turns the flat, ordered list of conditions and operators in DynamicQueryParameters into one
 * expression tree. It scans the list once from left to right, keeping a stack of partial results
 * with one entry per open parenthesis.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Calteto.Repository;

namespace Cards.Documents.QueryBuilder {
    public static partial class DynamicQueryParametersFilter {
        /// <summary>
        /// The conditions as a predicate over the document type named by DocType, read as the query
        /// text reads them: parentheses group, And binds tighter than Or. No conditions pass every
        /// document.
        /// </summary>
        public static LambdaExpression BuildLambda(this DynamicQueryParameters qp) {
            ParameterExpression doc = Expression.Parameter(GenericsService.DocumentType(qp.DocType));
            // Each entry saves the outer group's any (finished Or branches) and all (the And chain
            // still being built).
            Stack<(Expression any, Expression all)> groups = new Stack<(Expression any, Expression all)>();
            Expression any = null, all = null;
            foreach (QueryPropertyValue v in qp.PropertiesAndValues.AddMissingAnds()) {
                switch (v.OperationType) {
                    case OperationType.OpenParenthesis:
                        groups.Push((any, all));
                        any = all = null;
                        break;
                    case OperationType.CloseParenthesis:
                        // A close parenthesis folds the inner group into one expression and
                        // And-joins it onto the outer chain. For example, in ( A Or B ) And C the
                        // close makes all A||B, and then C gives (A||B)&&C. Pop on an empty stack
                        // throws InvalidOperationException, so every close needs an earlier open.
                        Expression inner = Either(any, all);
                        (any, all) = groups.Pop();
                        all = Both(all, inner);
                        break;
                    case OperationType.Or:
                        // Or ends the current And chain. For example, A Or B And C gives any A,
                        // then all B&&C, and finally A||(B&&C).
                        any = Either(any, all);
                        all = null;
                        break;
                    // An And with no property name only joins conditions, which are And-ed anyway;
                    // an And that carries a property name falls to default and is read as a
                    // condition.
                    case OperationType.And when string.IsNullOrEmpty(v.PropertyName):
                        break;
                    default:
                        all = Both(all, v.AsExpression(doc));
                        break;
                }
            }
            return Expression.Lambda(Either(any, all) ?? Expression.Constant(true), doc);
        }

        /// <summary>
        /// A null side means empty, so joining with it returns the other side unchanged.
        /// </summary>
        static Expression Both(Expression a, Expression b) => a == null ? b : b == null ? a : Expression.AndAlso(a, b);

        static Expression Either(Expression a, Expression b) => a == null ? b : b == null ? a : Expression.OrElse(a, b);
    }
}
