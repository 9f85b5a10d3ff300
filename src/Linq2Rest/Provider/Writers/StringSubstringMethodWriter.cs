/*
 * Turns a string Substring call in a LINQ expression tree into the OData substring filter
 * function, in its two-operand or three-operand form, for a REST query URI.
 */
using System;
using System.Linq.Expressions;

#pragma warning disable 1573

namespace Linq2Rest.Provider.Writers
{
    internal class StringSubstringMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Matching uses only the declaring type and the method name, so both Substring
            // overloads reach Handle.
            return expression.Method.DeclaringType == typeof( string ) &&
                   expression.Method.Name == "Substring";
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            var instanceExpression = expression.Object;

            // One argument means a start index only. For example, Name.Substring(2) becomes
            // substring(Name, 2) if the delegate renders the member as Name.
            if( expression.Arguments.Count == 1 )
            {
                Expression startIndexExpression = expression.Arguments[0];

                return String.Format(
                    "substring({0}, {1})",
                    expressionWriter( instanceExpression ),
                    expressionWriter( startIndexExpression ) );
            }
            else
            {
                // With two arguments the length is written as the third operand, so
                // Name.Substring(2, 3) becomes substring(Name, 2, 3).
                Expression startIndexExpression = expression.Arguments[0];
                Expression lengthExpression = expression.Arguments[1];

                return String.Format(
                    "substring({0}, {1}, {2})",
                    expressionWriter( instanceExpression ),
                    expressionWriter( startIndexExpression ),
                    expressionWriter( lengthExpression ) );
            }
        }
    }
}
