using System;
using System.Linq.Expressions;

namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// Writes a method call of a filter expression as a URI function.
    /// </summary>
    internal interface IMethodCallWriter
    {
        /// <summary>
        /// Checks whether this writer handles the given call.
        /// </summary>
        bool CanHandle( MethodCallExpression expression );

        /// <summary>
        /// Writes the call; <paramref name="expressionWriter"/> writes its operands.
        /// </summary>
        string Handle( MethodCallExpression expression, Func<Expression, string> expressionWriter );
    }
}
