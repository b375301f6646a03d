/*
 * Turns a tree of query nodes into a LINQ expression body over one shared parameter. Leaf nodes
 * yield either a property read on that parameter or a constant. A pre-built node hands back its
 * stored expression unchanged. A binary node builds both children first and then joins them
 * according to its OperationType. Calling Build on the root with a single ParameterExpression
 * passes that same parameter down to every property leaf beneath it.
 */
using System;
using System.Linq.Expressions;

namespace Cards.Documents.Linq {
    public abstract class ExpressionQuery {
        public OperationType OperationType { get; set; }

        /// <summary>
        /// pexp is the parameter that property nodes read from; each subclass decides whether to
        /// use it.
        /// </summary>
        public abstract Expression Build(ParameterExpression pexp);
    }

    public class PreBuiltQuery : ExpressionQuery {
        Expression query;

        public PreBuiltQuery(Expression exp) {
            query = exp;
        }

        /// <summary>
        /// pexp is ignored, so the stored expression must already use the same ParameterExpression
        /// that the rest of the tree is built with.
        /// </summary>
        public override Expression Build(ParameterExpression pexp) {
            return query;
        }
    }

    public class PropertyQuery : ExpressionQuery {
        public Type DocType { get; set; }

        public string Property { get; set; }

        public override Expression Build(ParameterExpression pexp) {
            // Throws ArgumentException if pexp's type has no property by this name; DocType is not
            // consulted.
            return Expression.Property(pexp, Property);
        }
    }

    public class ValueQuery : ExpressionQuery {
        public object Value { get; set; }

        public override Expression Build(ParameterExpression pexp) {
            // The constant takes Value's runtime type, or object when Value is null, and the
            // comparison in BinaryQuery then needs that type to fit.
            return Expression.Constant(Value);
        }
    }

    public class BinaryQuery : ExpressionQuery {
        public ExpressionQuery Left { get; set; }

        public ExpressionQuery Right { get; set; }

        public override Expression Build(ParameterExpression pexp) {
            Expression left = Left.Build(pexp);
            Expression right = Right.Build(pexp);
            return InternalBuild(left, right);
        }

        /// <summary>
        /// Comparison cases need operands of matching types: an int property against a boxed int 5
        /// works, but against a boxed long it throws InvalidOperationException. And and Or need
        /// Boolean operands and short-circuit.
        /// </summary>
        Expression InternalBuild(Expression left, Expression right) {
            switch (this.OperationType) {
                case Documents.OperationType.And:
                    return Expression.AndAlso(left, right);
                case Documents.OperationType.Or:
                    return Expression.OrElse(left, right);
                case Documents.OperationType.Equals:
                    return Expression.Equal(left, right);
                case Documents.OperationType.NotEquals:
                    return Expression.NotEqual(left, right);
                case Documents.OperationType.GreaterThan:
                    return Expression.GreaterThan(left, right);
                case Documents.OperationType.LessThan:
                    return Expression.LessThan(left, right);
                case Documents.OperationType.GreaterThanOrEqual:
                    return Expression.GreaterThanOrEqual(left, right);
                case Documents.OperationType.LessThanOrEqual:
                    return Expression.LessThanOrEqual(left, right);
            }            
            // Any other OperationType, such as Contains, reaches this point.
            throw new NotSupportedException();
        }
    }
    public static class ExpressionQueryEx {
    }
}
