/*
 * Turns a string ToUpper or ToUpperInvariant call in a LINQ expression tree into the OData toupper
 * filter function used in a REST query URI.
 */
using System;
using System.Linq.Expressions;

namespace Linq2Rest.Provider.Writers
{
    internal class StringToUpperMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Both the culture-sensitive and the invariant forms map to the same OData function.
            return expression.Method.DeclaringType == typeof( string ) &&
                    ( expression.Method.Name == "ToUpper"
                    || expression.Method.Name == "ToUpperInvariant" );
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression instanceExpression = expression.Object;

            // Only the instance string is rendered; a culture argument, if present, is not
            // emitted.
            return string.Format(
                "toupper({0})",
                expressionWriter( instanceExpression ) );
        }
    }
}
