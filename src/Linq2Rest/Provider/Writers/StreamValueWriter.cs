using System;
using System.IO;

namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for mathing <see cref="T:System.IO.Stream"/> objects.
    /// </summary>
    internal class StreamValueWriter : ValueWriterBase<Stream>
    {
        /// <summary>
        /// Writes the value into the expression URI.
        /// </summary>
        /// <param name="value"> The value that should be writted. </param>
        /// <returns> The value in serialized expression format. </returns>
        public override string Write(object value)
        {
            var stream = (Stream)value;

            // Rewind when possible so the whole stream, not just the unread tail, is encoded into
            // the X'...' base64 literal.
            if( stream.CanSeek )
            {
                stream.Seek( 0, SeekOrigin.Begin );
            }

            // The buffer is sized from Length, so a 3-byte stream gives four base64 characters,
            // such as X'AAEC'.
            var buffer = new Byte[stream.Length];
            stream.ReadExactly( buffer, 0, buffer.Length );
            string serialized = Convert.ToBase64String( buffer );

            return string.Format( "X'{0}'", serialized );
        }
    }
}
