using System;
using System.Xml;

namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for mathing <see cref="TimeSpan"/> objects.
    /// </summary>
    internal class TimeSpanValueWriter : ValueWriterBase<TimeSpan>
    {
        /// <summary>
        /// Writes the value into the expression URI.
        /// </summary>
        /// <param name="value"> The value that should be writted. </param>
        /// <returns> The value in serialized expression format. </returns>
        public override string Write( object value )
        {
            // XmlConvert writes an ISO 8601 duration, so 1 hour 30 minutes becomes time'PT1H30M'.
            return string.Format( "time'{0}'", XmlConvert.ToString( (TimeSpan)value ) );
        }
    }
}
