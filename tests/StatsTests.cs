/*
 * Covers stats, achievements, global stats and the skill leaderboard, reached through
 * SteamPlatform and direct Steamworks calls. Each test makes a change or a request, then runs the
 * scene so the pending callbacks are delivered, and only then reads the result back. A read made
 * before its request completes sees old or zero values. SteamPeer stands in for other users whose
 * stats and scores are counted in global sums and ranks. Start uses a fresh cloud folder, and a
 * second Scene.Load gives a scene that has not yet been run.
 */
using System;
using Achievement;
using Steamworks;
using Xunit;

public class StatsTests
{
    /// <summary>A stored int stat reads back after a new request; the lumberjack achievement progresses, unlocks and resets, each read back after a new request.</summary>
    [Fact]
    public void StatsAndAchievementsGoThroughThePlatform()
    {
        Scene scene = TestScene.Start();
        SteamPlatform platform = (SteamPlatform)Platform.Current;
        // The value is set locally first, and the test passes only if it still reads 42 after a
        // fresh request.
        platform.SetStatsInt(StatisticID.chop_count, 42);
        bool received = false;
        platform.RequestCurrentStats(success => received = success);
        // 0.2 seconds of scene time is enough for the request's callback to set received.
        scene.Run(0.2f);
        Assert.True(received);
        Assert.Equal(42, platform.GetIntUserStat(StatisticID.chop_count));

        string name = AchievementID.all_lumberjacks_unlocked.ToString();
        bool achieved;
        // With no unlocked lumberjack key stored, the check leaves the achievement not achieved.
        // GetAchievement returning true only means the name is known.
        scene.engine.CheckUnlockedTimbermansNumber();
        Assert.True(SteamUserStats.GetAchievement(name, out achieved));
        Assert.False(achieved);
        // Storing the key built from PrefsKey_LumberUnlocked and 1 lets the next check unlock the
        // achievement.
        MyProfilePrefs.SetInt(GameEngine.PrefsKey_LumberUnlocked + 1, 1);
        scene.engine.CheckUnlockedTimbermansNumber();
        // A null callback is allowed. The request is still needed so that GetAchievement reads the
        // updated state.
        platform.RequestCurrentStats(null);
        scene.Run(0.2f);
        SteamUserStats.GetAchievement(name, out achieved);
        Assert.True(achieved);
        platform.ResetAchievement(AchievementID.all_lumberjacks_unlocked);
        platform.RequestCurrentStats(null);
        scene.Run(0.2f);
        SteamUserStats.GetAchievement(name, out achieved);
        Assert.False(achieved);
        TestScene.NoExceptions();
    }

    /// <summary>A read before the stats arrive fails with 0; global stats are read-only and sum every user.</summary>
    [Fact]
    public void FailedReadsAndGlobalStats()
    {
        TestScene.Start();
        // This second load has not run yet, so stats have not arrived. The early read fails and
        // sets intValue to 0 instead of keeping 5.
        Scene scene = Scene.Load();
        Statistic_t early = new Statistic_t(Statistic_t.StatType.Int, StatisticID.death_toll);
        early.intValue = 5;
        Assert.False(early.GetStat());
        Assert.Equal(0, early.intValue);
        scene.Run(1f);

        Statistic_t global = new Statistic_t(Statistic_t.StatType.GlobalInt, StatisticID.death_toll);
        // A GlobalInt statistic rejects both an int write and a float write.
        Assert.False(global.SetStat(7));
        Assert.False(global.SetStat(7.5f));

        SteamPlatform platform = (SteamPlatform)Platform.Current;
        platform.SetStatsInt(StatisticID.death_toll, 3);
        // Local 3 plus Bob's 4 should give 7. The global value reads 0 until RequestGlobalStats
        // completes.
        new SteamPeer("Bob").SetStat("death_toll", 4);
        Assert.Equal(0, platform.GetIntGloblStat(StatisticID.death_toll));
        bool received = false;
        platform.RequestGlobalStats(success => received = success);
        scene.Run(0.2f);
        Assert.True(received);
        Assert.Equal(7, platform.GetIntGloblStat(StatisticID.death_toll));
        TestScene.NoExceptions();
    }

    /// <summary>After a skill upload behind a better peer the avatar panel shows name, skill and rank; the end panel shows the change.</summary>
    [Fact]
    public void AvatarPanelShowsTheUploadedRankAndTheEndPanelItsChange()
    {
        Scene scene = TestScene.Start();
        // Bob has 100 and the local player uploads 30, so the rank is 2. With lastRankValue 5, the
        // end panel shows 5-2 = "+3". Later Carl's 200 pushes the rank to 3, and with
        // lastRankValue 2 the panel shows 2-3 = "-1".
        new SteamPeer("Bob").UploadScore(LeaderboardID.leaderboards_skill.ToString(), 100);
        MyProfilePrefs.SetInt(GameEngine.PrefsKey_WinPointsMulti, 30);
        // The end panel is brought in under network multiplayer mode before the upload, and
        // texts[6] is where it shows the rank change.
        scene.engine.mode = GameMode.NetworkMultiplayer;
        scene.engine.BringInPanel(PanelId.EndMultiplayerGamePanel);
        scene.endPanel.lastRankValue = 5;
        scene.engine.UpdatePlayerSkill(true);
        scene.Run(0.2f);

        string screen = scene.Screen();
        Assert.Contains("Name: Player", screen);
        Assert.Contains("Skill: 30", screen);
        Assert.Contains("Rank: 2", screen);
        Assert.NotNull(scene.avatarPanel.avatarRenderer.material.mainTexture);
        Assert.Equal(2, scene.engine.LastRank);
        Assert.Equal("+3", scene.endPanel.texts[6].Text);

        new SteamPeer("Carl").UploadScore(LeaderboardID.leaderboards_skill.ToString(), 200);
        scene.endPanel.lastRankValue = 2;
        scene.engine.UpdatePlayerSkill(true);
        scene.Run(0.2f);
        Assert.Contains("Rank: 3", scene.Screen());
        Assert.Equal("-1", scene.endPanel.texts[6].Text);
        TestScene.NoExceptions();
    }

    /// <summary>At start the avatar panel shows the skill and rank of the local player's own entry, below a better peer.</summary>
    [Fact]
    public void AvatarPanelShowsTheOwnEntryBelowTheTopAtStart()
    {
        TestScene.Start();
        // Here the local score goes straight through Steamworks. RunCallbacks delivers the
        // FindLeaderboard result, and its handler uploads 30 with KeepBest. The two-second run
        // then lets the avatar panel show that entry.
        Scene scene = Scene.Load();
        string board = LeaderboardID.leaderboards_skill.ToString();
        new SteamPeer("Bob").UploadScore(board, 100);
        CallResult<LeaderboardFindResult_t> found = CallResult<LeaderboardFindResult_t>.Create((result, failure) =>
            SteamUserStats.UploadLeaderboardScore(result.m_hSteamLeaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, 30, null, 0));
        found.Set(SteamUserStats.FindLeaderboard(board));
        SteamAPI.RunCallbacks();
        scene.Run(2f);

        string screen = scene.Screen();
        Assert.Contains("Skill: 30", screen);
        Assert.Contains("Rank: 2", screen);
        TestScene.NoExceptions();
    }

    /// <summary>A name over 16 characters is cut to 16 and gets "..."; finding the leaderboards asks for each board once and stops.</summary>
    [Fact]
    public void LongNameIsCutAndTheLeaderboardChainStops()
    {
        // The previous name is restored in finally even if Start throws, so later tests are not
        // affected. The 17-character name should show as its first 16 characters plus "...".
        string name = System.Environment.GetEnvironmentVariable("STEAM_USER_NAME");
        System.Environment.SetEnvironmentVariable("STEAM_USER_NAME", "ABCDEFGHIJKLMNOPQ");
        Scene scene;
        try
        {
            scene = TestScene.Start();
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("STEAM_USER_NAME", name);
        }
        Assert.Contains("Name: ABCDEFGHIJKLMNOP...", scene.Screen());

        SteamPlatform platform = (SteamPlatform)Platform.Current;
        // AllowDebug is on before the lookups. Exactly two "found: True" lines show each board
        // found once, and the extra FindNextLeaderboards call adds no lookup.
        platform.AllowDebug = true;
        platform.AchievementsStats.FindLeaderboards();
        scene.Run(0.5f);
        platform.FindNextLeaderboards();
        scene.Run(0.5f);
        Assert.Equal(2, TestScene.log.FindAll(line => line.StartsWith("Leaderboard ") && line.EndsWith("found: True")).Count);
        Assert.True(platform.LeaderboardsFound);
        TestScene.NoExceptions();
    }
}
