namespace Linq2Rest.Provider.Writers
{
    /// <summary>
    /// A writer for mathing <see cref="uint"/> objects.
    /// </summary>
    internal class UnsignedIntValueWriter : IntegerValueWriter<uint>
    {
    }
}
