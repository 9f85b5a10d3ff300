/*
 * Turns a string Replace call in a LINQ expression tree into the OData replace filter function
 * used in a REST query URI.
 */
using System;
using System.Linq.Expressions;

#pragma warning disable 1573

namespace Linq2Rest.Provider.Writers
{
    internal class StringReplaceMethodWriter : IMethodCallWriter
    {
        public bool CanHandle( MethodCallExpression expression )
        {
            // Matching uses only the declaring type and the method name, so every Replace overload
            // reaches Handle.
            return expression.Method.DeclaringType == typeof( string ) &&
                   expression.Method.Name == "Replace";
        }

        public string Handle(MethodCallExpression expression, Func<Expression, string> expressionWriter)
        {
            Expression toReplace = expression.Arguments[0];
            Expression replacement = expression.Arguments[1];
            Expression memberExpression = expression.Object;

            // Operands keep the C# order: the instance string, then the old value, then the new
            // value, each rendered by the supplied delegate.
            return string.Format(
                "replace({0}, {1}, {2})",
                expressionWriter( memberExpression ),
                expressionWriter( toReplace ),
                expressionWriter( replacement ) );
        }
    }
}
