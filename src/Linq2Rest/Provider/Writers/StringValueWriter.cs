namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for mathing <see cref="string"/> objects.
    /// </summary>
    internal class StringValueWriter : ValueWriterBase<string>
    {
        /// <summary>
        /// Writes the value into the expression URI.
        /// </summary>
        /// <param name="value"> The value that should be writted. </param>
        /// <returns> The value in serialized expression format. </returns>
        public override string Write( object value )
        {
            // Single quotes are doubled so the value cannot close the literal early. it's becomes
            // 'it''s'.
            object escaped = value == null ? null : value.ToString().Replace( "'", "''" );

            return string.Format( "'{0}'", escaped );
        }
    }
}
