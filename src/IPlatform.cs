/*
 * Puts cloud files, stats, achievements and leaderboards behind one interface. Leaderboard answers
 * still come as Steamworks structs, so callers of those members depend on Steamworks.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using Achievement;

/// <summary>
/// What the game calls on the current platform through Platform.Current.
/// </summary>
public interface IPlatform
{
    bool AllowDebug { get; }

    void Initialize(Action<bool> initComplete = null);

    // Cloud
    bool IsFileExists(string filePath);
    /// <summary>
    /// The bool reports whether the read worked; data is the file's content.
    /// </summary>
    bool ReadFile(string filePath, out byte[] data);
    bool WriteFile(string filePath, byte[] data);

    // Statistics and achievements
    void SetStatsInt(StatisticID statID, int value, bool send = true);
    void UnlockAchievement(AchievementID achievementID);
    /// <summary>
    /// Progress and its goal are both unsigned, so neither can be negative.
    /// </summary>
    void ProgressAchievement(AchievementID achievementID, uint currProgress, uint maxProgress);

    // Leaderboards
    bool LeaderboardsFound { get; }
    void ReportScore(LeaderboardID leaderboard, int score);
    /// <summary>
    /// The entries go to the callback later, not in the return value.
    /// </summary>
    void DownloadLeaderboardEntries(LeaderboardID leaderboardID, int rangeStart, int rangeEnd, Action<List<LeaderboardEntry_t>> onLeaderboardDownloaded = null);
    /// <summary>
    /// One callback serves every board, so it is told which board each upload answered.
    /// </summary>
    void SetLeaderboardUploadedCallback(Action<LeaderboardID, LeaderboardScoreUploaded_t> callback);
}
