/*
 * Builds LINQ predicate expressions and combines them at runtime. New, True and False give a seed
 * predicate. The And and Or extensions join two predicates into one lambda by rewriting both
 * bodies onto a shared parameter with ReplaceParameterVisitor, so the result stays a
 * single-parameter expression tree that a LINQ provider can translate. Seed with True and chain
 * And, or seed with False and chain Or, so the seed does not change the outcome.
 */
using System;
using System.Linq.Expressions;

namespace LORVELOR.Guru.Framework.Base.Helpers;

/// <summary>
///     A helper class to dynamically create expressions
///     https://stackoverflow.com/a/2195583
/// </summary>
public static class PredicateHelper
{
    /// <summary>
    ///     Returns a predicate that represent by default true or false.
    /// </summary>
    /// <typeparam name="T">The type of the object.</typeparam>
    /// <param name="defaultExpression">The default expression.</param>
    public static Expression<Func<T, bool>> New<T>(bool defaultExpression)
    {
        return defaultExpression ? True<T>() : False<T>();
    }

    /// <summary>
    ///     Creates a true predicate expression.
    /// </summary>
    public static Expression<Func<T, bool>> True<T>()
    {
        return f => true;
    }

    /// <summary>
    ///     Creates a false predicate expression.
    /// </summary>
    public static Expression<Func<T, bool>> False<T>()
    {
        return f => false;
    }

    public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> expr1,
        Expression<Func<T, bool>> expr2)
    {
        var secondBody = expr2.Body;
        var param = Expression.Parameter(typeof(T), "param");
        // Both bodies must refer to the same parameter. Otherwise the combined lambda would
        // reference an unbound parameter and fail when it is compiled or translated. For example,
        // (x => x.A).And(y => y.B) becomes param => param.A && param.B.
        var firstBody = new ReplaceParameterVisitor(expr1.Parameters[0], param).Visit(expr1.Body);
        var secondBodyVisitor = new ReplaceParameterVisitor(expr2.Parameters[0], param);
        var conditionExpr = secondBodyVisitor.Visit(secondBody);
        // AndAlso short-circuits, so the second condition runs only when the first is true.
        return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(firstBody, conditionExpr), param);
    }

    public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> expr1,
        Expression<Func<T, bool>> expr2)
    {
        var secondBody = expr2.Body;
        var param = Expression.Parameter(typeof(T), "param");
        var firstBody = new ReplaceParameterVisitor(expr1.Parameters[0], param).Visit(expr1.Body);
        var secondBodyVisitor = new ReplaceParameterVisitor(expr2.Parameters[0], param);
        var conditionExpr = secondBodyVisitor.Visit(secondBody);
        return Expression.Lambda<Func<T, bool>>(Expression.OrElse(firstBody, conditionExpr), param);
    }

    private class ReplaceParameterVisitor : ExpressionVisitor
    {
        private readonly ParameterExpression _newParameter;
        private readonly ParameterExpression _oldParameter;

        public ReplaceParameterVisitor(ParameterExpression oldParameter, ParameterExpression newParameter)
        {
            _oldParameter = oldParameter;
            _newParameter = newParameter;
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            // Parameters are matched by reference, so only the source lambda's own parameter
            // object is swapped and other parameters are left as they are.
            return node == _oldParameter ? _newParameter : base.VisitParameter(node);
        }
    }
}
