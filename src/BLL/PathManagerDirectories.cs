/*
 * Enumerates path manager directories; Data is the only entry.
 */
namespace BLL
{
	public enum PathManagerDirectories
	{
		Data,
	}
}
