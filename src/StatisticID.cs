/// <summary>
/// The game's Steam stats; each member's name is the stat's Steam name (see Statistic_t).
/// </summary>
public enum StatisticID
{
    chop_count,
    death_toll,
    online_matches_played,
    opponents_defeated,
}
