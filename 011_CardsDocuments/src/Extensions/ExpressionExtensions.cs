/*
 * Helpers for LINQ expression trees: PropertyName reads the member name from a lambda whose body
 * is a property or field access, and And and Or join the bodies of two predicates into one new
 * predicate lambda.
 */
using System;
using System.Linq.Expressions;

namespace Cards.Documents.Extensions;

public static class ExpressionExtensions
{
    public static string? PropertyName<T>(Expression<Func<T>> propertyExpression)
    {
        if (propertyExpression.Body is MemberExpression memberExpression)
        {
            return memberExpression.Member.Name;
        }
        return null;

    }

    public static string? ToQuery<T>(Expression<Func<T, bool>> pexp) =>
        (pexp is BinaryExpression bexp)
            ? "success"
            : null;

    /// <summary>
    /// Expression.And on two bool bodies gives a logical AND that evaluates both sides, and the new
    /// lambda takes its parameter list from exp1.
    /// </summary>
    public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> exp1, Expression<Func<T, bool>> exp2)
    {
        var result = Expression.And(exp1.Body, exp2.Body);
        return Expression.Lambda<Func<T, bool>>(result, exp1.Parameters);
    }

    public static Expression<Func<T, bool>> Or<T>(Expression<Func<T, bool>> exp1, Expression<Func<T, bool>> exp2)
    {
        var result = Expression.Or(exp1.Body, exp2.Body);
        return Expression.Lambda<Func<T, bool>>(result, exp1.Parameters);
    }
}
