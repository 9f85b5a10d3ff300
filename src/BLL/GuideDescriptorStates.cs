namespace BLL
{
	/// <summary>
	/// Steps of a guide light: waits for the lights before it, rises, fades, is off.
	/// </summary>
	public enum GuideDescriptorStates
	{
		Increase_WaitToStart,
		Increase_Started,
		Decreasing,
		TurnedOff,
	}
}
