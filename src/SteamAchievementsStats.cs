/*
 * Builds one per-user and one global Statistic_t for each StatisticID and a record for each known
 * achievement, then registers the Steam handlers that receive the answers. Each request keeps the
 * caller's callback in a field, and the matching handler takes it, clears the field and calls it,
 * so a callback is called at most once per answer. Leaderboards are looked up in a chain:
 * FindLeaderboards starts at the first board, and each find result stores the handle and asks
 * SteamPlatform for the next lookup until every board has been tried. Score uploads and entry
 * downloads work only for boards whose handle was found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Steamworks;
using Achievement;

/// <summary>
/// The player's Steam stats, achievements and leaderboards (SteamUserStats), as SteamPlatform
/// forwards them. Answers come through the callbacks that SteamManager runs each frame.
/// </summary>
public class SteamAchievementsStats
{
    /// <summary>
    /// Used only to hand the next leaderboard lookup back through
    /// SteamPlatform.FindNextLeaderboards.
    /// </summary>
    private SteamPlatform platform;

    // One per-user int stat and one global int stat per StatisticID.
    private Dictionary<StatisticID, Statistic_t> stats = new Dictionary<StatisticID, Statistic_t>();
    /// <summary>
    /// Global values are read as long through GetIntGlboalStat.
    /// </summary>
    private Dictionary<StatisticID, Statistic_t> globalStats = new Dictionary<StatisticID, Statistic_t>();

    /// <summary>
    /// Only all_lumberjacks_unlocked is added, so unlocking, resetting or progressing any other
    /// AchievementID throws KeyNotFoundException.
    /// </summary>
    private Dictionary<AchievementID, Achievement_t> achievements = new Dictionary<AchievementID, Achievement_t>();

    /// <summary>
    /// Combined with +=, so every caller waiting for the same answer is called once it comes; the
    /// handler then clears the field.
    /// </summary>
    private Action<bool> onCurrentStatsReceived;
    private Action<bool> onGlobalStatsReceived;
    /// <summary>
    /// Holds one callback only: a new download replaces the one still waiting.
    /// </summary>
    private Action<List<LeaderboardEntry_t>> onLeaderboardDownloaded;
    private Action<LeaderboardID, LeaderboardScoreUploaded_t> onLeaderboardUploaded;

    // Leaderboards are looked up one after another in enum order; handles of those found.
    private LeaderboardID[] leaderboardIds = (LeaderboardID[])Enum.GetValues(typeof(LeaderboardID));
    /// <summary>
    /// Index in leaderboardIds of the board whose lookup is pending. OnLeaderboardFindResult reads
    /// it to know which board answered, so only one lookup may be pending at a time.
    /// </summary>
    private int nextLeaderboard;
    private Dictionary<LeaderboardID, SteamLeaderboard_t> leaderboards = new Dictionary<LeaderboardID, SteamLeaderboard_t>();

    // Held in fields so the handlers stay registered while this object lives.
    protected Callback<UserStatsReceived_t> m_UserStatsReceived;
    /// <summary>
    /// UserStatsStored answers only go to the log.
    /// </summary>
    protected Callback<UserStatsStored_t> m_UserStatsStored;
    protected CallResult<GlobalStatsReceived_t> m_GlobalStatsReceived;
    protected CallResult<LeaderboardFindResult_t> m_LeaderboardFindResult;
    protected CallResult<LeaderboardScoresDownloaded_t> m_LeaderboardScoresDownloaded;
    // One per board, so uploads to different boards in the same frame are all answered.
    protected Dictionary<LeaderboardID, CallResult<LeaderboardScoreUploaded_t>> m_LeaderboardScoreUploaded = new Dictionary<LeaderboardID, CallResult<LeaderboardScoreUploaded_t>>();

    public SteamAchievementsStats(SteamPlatform platform)
    {
        this.platform = platform;

        // With four StatisticIDs this creates eight Statistic_t objects, four local and four
        // global.
        foreach (StatisticID id in Enum.GetValues(typeof(StatisticID)))
        {
            stats[id] = new Statistic_t(Statistic_t.StatType.Int, id);
            globalStats[id] = new Statistic_t(Statistic_t.StatType.GlobalInt, id);
        }

        // The enum name doubles as the Steam API name of the achievement.
        achievements[AchievementID.all_lumberjacks_unlocked] = new Achievement_t(AchievementID.all_lumberjacks_unlocked,
            AchievementID.all_lumberjacks_unlocked.ToString(), "All lumberjacks", "Unlock every lumberjack");

        // A Callback runs for every such event, while a CallResult runs only for the handle given
        // to its Set.
        m_UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        m_UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
        m_GlobalStatsReceived = CallResult<GlobalStatsReceived_t>.Create(OnGlobalStatsReceived);
        m_LeaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFindResult);
        m_LeaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnLeaderboardScoresDownloaded);
        foreach (LeaderboardID id in leaderboardIds)
        {
            // Copies the loop variable so each lambda keeps its own board rather than sharing one
            // variable.
            LeaderboardID board = id;
            m_LeaderboardScoreUploaded[board] = CallResult<LeaderboardScoreUploaded_t>.Create(
                (result, ioFailure) => OnLeaderboardScoreUploaded(board, result, ioFailure));
        }
    }

    // Stats

    public void RequestUserStats()
    {
        // Nobody waits for this answer; the stats are just refreshed.
        RequestCurrentStats(null);
    }

    /// <summary>
    /// Calls onStatsReceived(success) when Steam's answer comes, or at once if Steam refuses.
    /// </summary>
    public void RequestCurrentStats(Action<bool> onStatsReceived)
    {
        // Added before the request, so the immediate CurrentStatsReceived(false) on a refused
        // request still reaches this caller.
        onCurrentStatsReceived += onStatsReceived;
        if (!SteamUserStats.RequestCurrentStats())
            CurrentStatsReceived(false);
    }

    public void RequestGlobalStats(Action<bool> onStatsReceived)
    {
        onGlobalStatsReceived += onStatsReceived;
        // Totals only, no day-by-day history.
        m_GlobalStatsReceived.Set(SteamUserStats.RequestGlobalStats(0));
    }

    /// <summary>
    /// 0 if the stats have not arrived (Statistic_t resets a failed read).
    /// </summary>
    public int GetIntLocalStat(StatisticID id)
    {
        // GetStat refreshes the cached value from Steam before it is read.
        stats[id].GetStat();
        return stats[id].intValue;
    }

    public long GetIntGlboalStat(StatisticID id)
    {
        globalStats[id].GetStat();
        return globalStats[id].longValue;
    }

    public void SetStatsInt(StatisticID id, int value, bool send)
    {
        stats[id].SetStat(value);
        // Passing send as false lets several stats be set and then uploaded with one StoreStats
        // call.
        if (send)
            StoreStats();
    }

    public void SetStatsFloat(StatisticID id, float value, bool send)
    {
        stats[id].SetStat(value);
        if (send)
            StoreStats();
    }

    public bool StoreStats()
    {
        // Uploads every pending stat and achievement change; false means nothing went out.
        return SteamUserStats.StoreStats();
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        bool success = pCallback.m_eResult == EResult.k_EResultOK;
        if (success)
        {
            // Achievement flags are refreshed only on success; on failure they keep their earlier
            // values.
            foreach (Achievement_t achievement in achievements.Values)
            {
                bool achieved;
                SteamUserStats.GetAchievement(achievement.m_strAchievementID, out achieved);
                achievement.m_bAchieved = achieved;
            }
        }
        if (Platform.Current.AllowDebug)
            Debug.Log("UserStatsReceived: " + pCallback.m_eResult);
        CurrentStatsReceived(success);
    }

    private void CurrentStatsReceived(bool success)
    {
        // Cleared before the call, so a callback that asks for stats again is kept for the next
        // answer instead of being wiped.
        Action<bool> callback = onCurrentStatsReceived;
        onCurrentStatsReceived = null;
        if (callback != null)
            callback(success);
    }

    private void OnUserStatsStored(UserStatsStored_t pCallback)
    {
        if (Platform.Current.AllowDebug)
            Debug.Log("UserStatsStored: " + pCallback.m_eResult);
    }

    private void OnGlobalStatsReceived(GlobalStatsReceived_t pCallback, bool bIOFailure)
    {
        // Success needs both an answer and an OK result.
        bool success = !bIOFailure && pCallback.m_eResult == EResult.k_EResultOK;
        if (Platform.Current.AllowDebug)
            Debug.Log("GlobalStatsReceived: " + success);

        Action<bool> callback = onGlobalStatsReceived;
        onGlobalStatsReceived = null;
        if (callback != null)
            callback(success);
    }

    // Achievements

    public void UnlockAchievement(AchievementID id)
    {
        Achievement_t achievement = achievements[id];
        achievement.m_bAchieved = true;
        // SetAchievement only changes Steam's local state; the StoreStats call after it uploads
        // the change.
        SteamUserStats.SetAchievement(achievement.m_strAchievementID);
        StoreStats();
    }

    public void ResetAchievement(AchievementID id)
    {
        Achievement_t achievement = achievements[id];
        achievement.m_bAchieved = false;
        SteamUserStats.ClearAchievement(achievement.m_strAchievementID);
        StoreStats();
    }

    /// <summary>
    /// Shows the progress; reaching maxProgress unlocks the achievement.
    /// </summary>
    public void ProgressAchievement(AchievementID id, uint currProgress, uint maxProgress)
    {
        // With maxProgress 10, a currProgress of 10 or more unlocks the achievement, while 3 only
        // makes Steam show 3/10 progress.
        if (currProgress >= maxProgress)
            UnlockAchievement(id);
        else
            SteamUserStats.IndicateAchievementProgress(achievements[id].m_strAchievementID, currProgress, maxProgress);
    }

    // Leaderboards

    public bool LeaderboardFound { get { return leaderboards.Count == leaderboardIds.Length; } }

    public void FindLeaderboards()
    {
        // Starts again from the first board; handles already found stay in the dictionary.
        nextLeaderboard = 0;
        FindNextLeaderboard();
    }

    /// <summary>
    /// Looks up the next board; after the last one nothing more is asked.
    /// </summary>
    public void FindNextLeaderboard()
    {
        if (nextLeaderboard >= leaderboardIds.Length)
            return;
        // The board's enum name is its Steam name.
        m_LeaderboardFindResult.Set(SteamUserStats.FindLeaderboard(leaderboardIds[nextLeaderboard].ToString()));
    }

    private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool bIOFailure)
    {
        // Lookups go one at a time, so the board that answered is the one at nextLeaderboard.
        LeaderboardID id = leaderboardIds[nextLeaderboard];
        // A board not found is skipped, so LeaderboardFound stays false, but the others are
        // still looked up.
        if (!bIOFailure && pCallback.m_bLeaderboardFound != 0)
            leaderboards[id] = pCallback.m_hSteamLeaderboard;
        if (Platform.Current.AllowDebug)
            Debug.Log("Leaderboard " + id + " found: " + leaderboards.ContainsKey(id));

        // With two boards, the answer for index 0 moves on to 1 and asks for the next lookup; the
        // answer for index 1 moves on to 2 and the chain stops.
        nextLeaderboard++;
        if (nextLeaderboard < leaderboardIds.Length)
            platform.FindNextLeaderboards();
    }

    /// <summary>
    /// Uploads the score, keeping the player's best; ignored until the board is found.
    /// </summary>
    public void ReportScore(LeaderboardID id, int score)
    {
        SteamLeaderboard_t board;
        if (!leaderboards.TryGetValue(id, out board))
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("ReportScore: leaderboard not found " + id);
            return;
        }
        // Sends no extra details with the score.
        SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(board,
            ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
        // Each board has its own call result, so the answer comes back tagged with this board's
        // id.
        m_LeaderboardScoreUploaded[id].Set(handle);
    }

    public void SetLeaderboardUploadedCallback(Action<LeaderboardID, LeaderboardScoreUploaded_t> callback)
    {
        onLeaderboardUploaded = callback;
    }

    private void OnLeaderboardScoreUploaded(LeaderboardID id, LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        if (Platform.Current.AllowDebug)
            Debug.Log("LeaderboardScoreUploaded " + id + ": " + pCallback.m_nScore + ", rank " + pCallback.m_nGlobalRankNew);
        // An upload that fails with an I/O error is only logged; the listener is not told.
        if (!bIOFailure && onLeaderboardUploaded != null)
            onLeaderboardUploaded(id, pCallback);
    }

    /// <summary>
    /// Gives onDownloaded the entries from rangeStart to rangeEnd around the local user's global rank
    /// (none on failure, or when he has no entry).
    /// </summary>
    public void DownloadLeaderboardEntries(LeaderboardID id, int rangeStart, int rangeEnd, Action<List<LeaderboardEntry_t>> onDownloaded)
    {
        SteamLeaderboard_t board;
        // An unknown board is answered at once, in this call, with an empty list.
        if (!leaderboards.TryGetValue(id, out board))
        {
            if (onDownloaded != null)
                onDownloaded(new List<LeaderboardEntry_t>());
            return;
        }
        onLeaderboardDownloaded = onDownloaded;
        // The range is counted from the user's rank: rangeStart -2 and rangeEnd 2 ask for up to
        // two entries above him, his own entry, and up to two below.
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(board,
            ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, rangeStart, rangeEnd);
        m_LeaderboardScoresDownloaded.Set(handle);
    }

    private void OnLeaderboardScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        List<LeaderboardEntry_t> entries = new List<LeaderboardEntry_t>();
        if (!bIOFailure)
        {
            // Entries that fail to fetch are skipped, so the list can be shorter than
            // m_cEntryCount.
            for (int i = 0; i < pCallback.m_cEntryCount; i++)
            {
                LeaderboardEntry_t entry;
                if (SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out entry, null, 0))
                    entries.Add(entry);
            }
        }

        // Taken and cleared before the call, like the stats callbacks, so the callback can start a
        // new download.
        Action<List<LeaderboardEntry_t>> callback = onLeaderboardDownloaded;
        onLeaderboardDownloaded = null;
        if (callback != null)
            callback(entries);
    }
}
