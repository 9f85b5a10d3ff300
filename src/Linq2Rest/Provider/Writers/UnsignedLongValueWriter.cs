namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for mathing <see cref="ulong"/> objects.
    /// </summary>
    internal class UnsignedLongValueWriter : IntegerValueWriter<ulong>
    {
    }
}
