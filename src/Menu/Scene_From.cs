namespace Menu
{
    /// <summary>
    /// The menu that opened the leaderboard.
    /// </summary>
    public enum Scene_From
    {
        Menu_Select_Song,
        Menu_Result,
    }
}
