using System;

namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// An internal base class for all <see cref="IValueWriter" /> implementations.
    /// </summary>
    internal abstract class ValueWriterBase<T> : IValueWriter
    {
        /// <summary>
        /// Writes the value into the expression URI.
        /// </summary>
        /// <param name="value"> The value that should be writted. </param>
        /// <returns> The value in serialized expression format. </returns>
        public abstract string Write( object value );

        /// <summary>
        /// Checks whether this writer handles the given type.
        /// </summary>
        /// <param name="type"> The type to check. </param>
        /// <returns> True if the type is exactly <typeparamref name="T"/>. </returns>
        public bool Handles( Type type )
        {
            // The type must match exactly. A MemoryStream is not matched by the Stream writer, and
            // TimeSpan? is not matched by the TimeSpan writer.
            return typeof( T ) == type;
        }
    }
}
