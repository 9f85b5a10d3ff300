using System;

namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// Writes values of one type into the expression URI.
    /// </summary>
    internal interface IValueWriter
    {
        /// <summary>
        /// Checks whether this writer handles the given type.
        /// </summary>
        bool Handles( Type type );

        /// <summary>
        /// Writes the value into the expression URI.
        /// </summary>
        string Write( object value );
    }
}
