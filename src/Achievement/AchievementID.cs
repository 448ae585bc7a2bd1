namespace Achievement
{
    /// <summary>
    /// The game's Steam achievements; each member's name is the achievement's API name.
    /// </summary>
    public enum AchievementID
    {
        // Every lumberjack unlocked in the profile.
        all_lumberjacks_unlocked,
    }
}
