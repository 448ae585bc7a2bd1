/*
 * Implements the game's platform interface for Steam on PC. Initialize, when Steam is running,
 * reads launch options, sets up touch input, creates the achievements, cloud, network and utility
 * helpers, starts the game engine and requests stats and leaderboards; until it runs, those helper
 * fields are null. Almost every other member just delegates to one of the helpers. Touch setup
 * checks the Windows version to pick between two touch input objects.
 */
using UnityEngine;
using Steamworks;
using Achievement;

public class SteamPlatform : MonoBehaviour, IPlatform
{
    private CGameID m_GameID;

    private SteamAchievementsStats steamAchievementsStats;
    private SteamCloud steamCloud;
    private SteamNetwork steamNetwork;
    private SteamUtilities steamUtilities;

    /// <summary>
    /// Public so it can be set on the component; Initialize overwrites it from the launch options
    /// when Steam is up.
    /// </summary>
    public bool allowDebug = true;

    public SteamPlatform()
    {
    }

    public bool AllowDebug { get { return allowDebug; } set { allowDebug = value; } }
    public SteamAchievementsStats AchievementsStats { get { return steamAchievementsStats; } }
    public SteamCloud Cloud { get { return steamCloud; } }
    public SteamNetwork Network { get { return steamNetwork; } }
    public SteamUtilities Utilities { get { return steamUtilities; } }

    /// <summary>
    /// initComplete receives the Steam initialization state even when nothing was set up, so
    /// callers learn when Steam is unavailable.
    /// </summary>
    public void Initialize(System.Action<bool> initComplete = null)
    {
        if (SteamManager.Initialized)
        {
            allowDebug = LaunchOptions.Instance.logMePlenty;

            if (LaunchOptions.Instance.touchInput)
                EnableTouchInput();
            if (LaunchOptions.Instance.touchDebugger)
                EnableTouchDebugger();

            if (allowDebug)
                UnityEngine.Debug.Log("SteamPlatform.Initialize()");

            // The helpers must exist before the stats request and leaderboard lookup below, which
            // go through steamAchievementsStats.
            steamAchievementsStats = new SteamAchievementsStats(this);
            steamCloud = new SteamCloud();
            steamNetwork = new SteamNetwork();
            steamUtilities = new SteamUtilities();

            GameEngine.Instance.Initialize();

            steamAchievementsStats.RequestUserStats();
            steamAchievementsStats.FindLeaderboards();
        }
        if (initComplete != null)
            initComplete(SteamManager.Initialized);
    }

    private void EnableTouchDebugger()
    {
        SceneTouch st = FindObjectOfType<SceneTouch>();
        if (st == null)
            return;

        if (LaunchOptions.Instance.touchDebugger)
        {
            st.touchDebugger.SetActive(true);
        }
    }

    /// <summary>
    /// Swaps mouse input for the Windows 7 or Windows 8 touch object; on other platforms, when the
    /// OS query fails or when no SceneTouch exists, input is left unchanged.
    /// </summary>
    private void EnableTouchInput()
    {
        SceneTouch st = FindObjectOfType<SceneTouch>();
        if (st == null)
            return;

        if (AllowDebug)
            Debug.Log("INIT INPUT");

        bool isWindows7;
        if (IsWindows7or8(out isWindows7))
        {
            if (isWindows7)
            {
                st.mouseInput.SetActive(false);
                st.win7touches.gameObject.SetActive(true);
                st.win7touches.enabled = true;
            }
            else
            {
                st.mouseInput.SetActive(false);
                st.win8touches.gameObject.SetActive(true);
                st.win8touches.enabled = true;
            }
        }
    }

    /// <summary>
    /// Returns true only in a Windows player or editor whose OS info could be read. isWindows7
    /// starts true, so a non-NT platform or a major version below 6 is treated as Windows 7; e.g.
    /// version 6.1 has minor 1, below 2, giving true.
    /// </summary>
    private bool IsWindows7or8(out bool isWindows7)
    {
        // The plugin currently supports Windows 7 and up, with the new pointer input system supported in Windows 8.
        // Find out which OS we're using.
        isWindows7 = true;
        if (Application.platform == RuntimePlatform.WindowsPlayer
                    || Application.platform == RuntimePlatform.WindowsEditor)
        {
            System.OperatingSystem osInfo;
            try
            {
                osInfo = System.Environment.OSVersion;
                // NT 6.0 and 6.1 give true; 6.2, 6.3 and any later major version give false.
                if (osInfo.Platform == System.PlatformID.Win32NT && osInfo.Version.Major >= 6)
                {
                    isWindows7 = (osInfo.Version.Major == 6 && osInfo.Version.Minor < 2);
                }
            }
            catch
            {
                return false; //Unexpected error, can't get the OS info
            }

            return true; //We're on Windows
        }
        return false; //We don't want the touch plugin for windows whenever we're running on other platforms
    }

    public void FindNextLeaderboards()
    {
        steamAchievementsStats.FindNextLeaderboard();
    }

    // Platform Specific
    public GamePlatform GamePlatform { get { return GamePlatform.SteamPC; } }

    public bool IsPlatform(GamePlatform platform) { return this.GamePlatform == platform; }

    public void Shutdown()
    {
    }

    // Authentication
    public void Authenticate(System.Action<bool> authComplete = null)
    {
    }

    // Achievements
    public void UnlockAchievement(AchievementID achievementID)
    {
        steamAchievementsStats.UnlockAchievement(achievementID);
    }

    public void ResetAchievement(AchievementID achievementID)
    {
        steamAchievementsStats.ResetAchievement(achievementID);
    }

    public void ProgressAchievement(AchievementID achievementID, uint currProgress, uint maxProgress)
    {
        steamAchievementsStats.ProgressAchievement(achievementID, currProgress, maxProgress);
    }

    // Leaderboards
    public void ShowLeaderboards()
    {
        // Opens the Steam overlay on its Achievements page.
        SteamFriends.ActivateGameOverlay("Achievements");
    }

    // Cloud
    public bool IsFileExists(string filePath)
    {
        // Cloud methods forward to SteamCloud, which exists only after Initialize succeeded.
        return steamCloud.IsFileExists(filePath);
    }

    public bool ReadFile(string filePath, out byte[] data)
    {
        return steamCloud.ReadFile(filePath, out data);
    }

    public bool WriteFile(string filePath, byte[] data)
    {
        return steamCloud.WriteFile(filePath, data);
    }

    public void DeleteFile(string filePath)
    {
        steamCloud.DeleteFile(filePath);
    }

    public void MoveFile(string srcFilePath, string dstFilePath)
    {
        steamCloud.MoveFile(srcFilePath, dstFilePath);
    }

    public void CopyFile(string srcFilePath, string dstFilePath)
    {
        steamCloud.CopyFile(srcFilePath, dstFilePath);
    }

    // Statistics
    public void RequestCurrentStats(System.Action<bool> onStatsReceived = null)
    {
        steamAchievementsStats.RequestCurrentStats(onStatsReceived);
    }

    public void RequestGlobalStats(System.Action<bool> onStatsReceived = null)
    {
        steamAchievementsStats.RequestGlobalStats(onStatsReceived);
    }

    public int GetIntUserStat(StatisticID stat)
    {
        return steamAchievementsStats.GetIntLocalStat(stat);
    }

    public long GetIntGloblStat(StatisticID stat)
    {
        return steamAchievementsStats.GetIntGlboalStat(stat);
    }

    public void SetStatsInt(StatisticID statID, int value, bool send = true)
    {
        steamAchievementsStats.SetStatsInt(statID, value, send);
    }

    public void SetStatsFloat(StatisticID statID, float value, bool send = true)
    {
        steamAchievementsStats.SetStatsFloat(statID, value, send);
    }

    public bool StoreStats()
    {
        return steamAchievementsStats.StoreStats();
    }

    public int Language { get { return 0; } }

    public void ReportScore(LeaderboardID leaderboard, int score)
    {
        steamAchievementsStats.ReportScore(leaderboard, score);
    }

    public void DownloadLeaderboardEntries(LeaderboardID leaderboardID, int rangeStart, int rangeEnd, System.Action<System.Collections.Generic.List<LeaderboardEntry_t>> onLeaderboardDownloaded = null)
    {
        // The range and callback are passed unchanged to the stats helper, which performs the
        // download.
        steamAchievementsStats.DownloadLeaderboardEntries(leaderboardID, rangeStart, rangeEnd, onLeaderboardDownloaded);
    }

    public bool LeaderboardsFound { get { return steamAchievementsStats.LeaderboardFound; } }

    public void SetLeaderboardUploadedCallback(System.Action<LeaderboardID, LeaderboardScoreUploaded_t> callback)
    {
        steamAchievementsStats.SetLeaderboardUploadedCallback(callback);
    }
}
