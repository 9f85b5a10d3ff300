/*
 * Turns a string Contains call in a LINQ expression tree into the OData substringof filter
 * function used in a REST query URI.
 */
using System;
using System.Linq.Expressions;

#pragma warning disable 1573

namespace Linq2Rest.Provider.Writers
{
    internal class StringContainsMethodWriter : IMethodCallWriter
    {
        /// <summary>
        /// Matching uses only the declaring type and the method name, so every string.Contains
        /// overload is accepted.
        /// </summary>
        public bool CanHandle( MethodCallExpression expression )
        {
            return expression.Method.DeclaringType == typeof( string ) &&
                   expression.Method.Name == "Contains";
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression matchExpression = expression.Arguments[0];
            Expression memberExpression = expression.Object;

            // substringof takes the value searched for first and the searched string second; only
            // the first argument is written.
            return string.Format(
                "substringof({0}, {1})",
                expressionWriter( matchExpression ),
                expressionWriter( memberExpression ) );
        }
    }
}
