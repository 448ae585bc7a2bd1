/// <summary>
/// The game's Steam leaderboards; each member's name is the leaderboard's Steam name.
/// </summary>
public enum LeaderboardID
{
    leaderboards_skill,
    leaderboards_multitopscore,
}
