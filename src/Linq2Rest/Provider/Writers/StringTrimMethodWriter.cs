/*
 * Turns a string Trim call in a LINQ expression tree into the OData trim filter function used in a
 * REST query URI.
 */
using System;
using System.Linq.Expressions;

namespace Linq2Rest.Provider.Writers
{
    internal class StringTrimMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Matching uses only the declaring type and the method name, so Trim overloads that
            // take characters are also taken.
            return expression.Method.DeclaringType == typeof( string ) &&
                   expression.Method.Name == "Trim";
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression instanceExpression = expression.Object;

            // Only the instance string is written; any characters passed to Trim are not emitted.
            return string.Format(
                "trim({0})",
                expressionWriter( instanceExpression ) );
        }
    }
}
