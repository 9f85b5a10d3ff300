/*
 * Turns a string ToLower or ToLowerInvariant call in a LINQ expression tree into the OData tolower
 * filter function used in a REST query URI.
 */
using System;
using System.Linq.Expressions;

namespace Linq2Rest.Provider.Writers
{
    internal class StringToLowerMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Both the culture-sensitive and the invariant forms map to the same OData function.
            return expression.Method.DeclaringType == typeof( string ) &&
                    ( expression.Method.Name == "ToLower" ||
                    expression.Method.Name == "ToLowerInvariant" );
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression instanceExpression = expression.Object;

            // Only the instance string is rendered; a culture argument, if present, is not
            // emitted.
            return string.Format(
                "tolower({0})",
                expressionWriter( instanceExpression ) );
        }
    }
}
