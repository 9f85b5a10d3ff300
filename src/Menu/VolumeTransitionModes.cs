namespace Menu
{
    /// <summary>
    /// Fade of Main's background music.
    /// </summary>
    public enum VolumeTransitionModes
    {
        NoChange,
        Increasing,
        Decreasing,
    }
}
