using System.Globalization;

namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for integer types: the plain invariant number.
    /// </summary>
    internal class IntegerValueWriter<T> : ValueWriterBase<T>
    {
        /// <summary>
        /// Writes the value into the expression URI.
        /// </summary>
        /// <param name="value"> The value that should be writted. </param>
        /// <returns> The value in serialized expression format. </returns>
        public override string Write( object value )
        {
            return string.Format( CultureInfo.InvariantCulture, "{0}", value );
        }
    }
}
