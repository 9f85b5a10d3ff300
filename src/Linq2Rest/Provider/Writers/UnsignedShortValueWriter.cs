namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for mathing <see cref="ushort"/> objects.
    /// </summary>
    internal class UnsignedShortValueWriter : IntegerValueWriter<ushort>
    {
    }
}
