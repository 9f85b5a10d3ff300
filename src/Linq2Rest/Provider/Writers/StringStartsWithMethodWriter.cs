/*
 * Turns a string StartsWith call in a LINQ expression tree into the OData startswith filter
 * function used in a REST query URI.
 */
using System;
using System.Linq.Expressions;

#pragma warning disable 1573

namespace Linq2Rest.Provider.Writers
{
    internal class StringStartsWithMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Matching uses only the declaring type and the method name, so every StartsWith
            // overload is taken.
            return expression.Method.DeclaringType == typeof( string ) &&
                   expression.Method.Name == "StartsWith";
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression matchExpression = expression.Arguments[0];
            Expression memberExpression = expression.Object;

            // The instance string goes first and the prefix second; arguments after the first are
            // not emitted.
            return string.Format(
                "startswith({0}, {1})",
                expressionWriter( memberExpression ),
                expressionWriter( matchExpression ) );
        }
    }
}
