/*
 * Enumerates the score outcomes of a hit object, starting from Unknown.
 */
namespace BLL
{
	public enum HittedObjectScoreStates
	{
		Unknown,
		Incorrect,
		Incorrect_Maybe,
		Missed,
		Correct,
	}
}
