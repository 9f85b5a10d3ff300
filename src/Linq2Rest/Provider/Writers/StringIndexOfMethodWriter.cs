/*
 * Turns a string IndexOf call in a LINQ expression tree into the OData indexof filter function
 * used in a REST query URI.
 */
using System;
using System.Linq.Expressions;

#pragma warning disable 1573

namespace Linq2Rest.Provider.Writers
{
    internal class StringIndexOfMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Matching uses only the declaring type and the method name, so every IndexOf overload
            // is taken.
            return expression.Method.DeclaringType == typeof( string ) &&
                   expression.Method.Name == "IndexOf";
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression matchExpression = expression.Arguments[0];
            Expression memberExpression = expression.Object;

            // The instance string goes first and the searched value second; any start index or
            // comparison argument is dropped.
            return string.Format(
                "indexof({0}, {1})",
                expressionWriter( memberExpression ),
                expressionWriter( matchExpression ) );
        }
    }
}
