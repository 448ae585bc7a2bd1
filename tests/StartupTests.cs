/*
 * Checks that a fresh start shows the menu panels with every platform interface set, and that
 * profile values saved to the cloud folder come back after a restart. It also checks that a
 * cut-off save loses only its tail, and that the built example, run as a separate process, reacts
 * to its launch options. Each test calls TestScene.Start first, which gives it a new cloud folder.
 * Start(keepCloud: true) reloads from the folder the last session wrote, so saving before the
 * restart is required. RunExample passes that same folder to the child process through
 * STEAM_CLOUD_DIR, so values saved in this process show up there.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class StartupTests
{
    [Fact]
    public void StartBringsInTheMenusOverTheMenuEnvironment()
    {
        // Start has already run the scene for two seconds, so panels brought in during startup are
        // on screen by now.
        Scene scene = TestScene.Start();
        string screen = scene.Screen();
        Assert.Contains("[TitlePanel]", screen);
        Assert.Contains("[MultiplayerPanel]", screen);
        Assert.Contains("[AvatarPanel]", screen);
        SteamPlatform platform = (SteamPlatform)Platform.Current;
        Assert.True(platform.AchievementsStats != null && platform.Cloud != null && platform.Network != null && platform.Utilities != null);
        Assert.Equal(1, scene.engine.environment.PlayerCount);
        TestScene.NoExceptions();
    }

    /// <summary>Profile values saved to slot1.save in the cloud folder come back on the next start.</summary>
    [Fact]
    public void SavedProfileIsLoadedOnTheNextStart()
    {
        TestScene.Start();
        // The cloud folder is new, so a key that was never set reads 0.
        Assert.Equal(0, MyProfilePrefs.GetInt("wins"));
        MyProfilePrefs.SetInt("wins", 3);
        // The second write replaces the first, which is why the reload expects 5 and not 3.
        MyProfilePrefs.SetInt("wins", 5);
        MyProfilePrefs.SetInt(GameEngine.PrefsKey_WinPointsMulti, 7);
        MyProfilePrefs.SetFloat("volume", 0.25f);
        MyProfilePrefs.SetString("name", "Żaba");
        MyProfilePrefs.SetULong("friend", ulong.MaxValue);
        MyProfilePrefs.Save();
        // Save must have written slot1.save before the restart, because keepCloud reuses only the
        // folder on disk.
        Assert.True(File.Exists(Path.Combine(TestScene.cloudDir, "slot1.save")));

        Scene scene = TestScene.Start(keepCloud: true);
        Assert.Equal(5, MyProfilePrefs.GetInt("wins"));
        Assert.Equal(0.25f, MyProfilePrefs.GetFloat("volume"));
        Assert.Equal("Żaba", MyProfilePrefs.GetString("name"));
        Assert.Equal(ulong.MaxValue, MyProfilePrefs.GetULong("friend"));
        // The Skill line is filled from PrefsKey_WinPointsMulti, so it shows the 7 stored above.
        Assert.Contains("Skill: 7", scene.Screen());
        TestScene.NoExceptions();
    }

    /// <summary>A cut-off save is reported, keeps the keys read before the cut, and the menus still come in.</summary>
    [Fact]
    public void DamagedSaveKeepsWhatWasReadAndStillStarts()
    {
        TestScene.Start();
        MyProfilePrefs.SetInt("first", 1);
        MyProfilePrefs.SetString("second", "long enough to be cut");
        MyProfilePrefs.Save();
        string slot = Path.Combine(TestScene.cloudDir, "slot1.save");
        byte[] data = File.ReadAllBytes(slot);
        // The range slice copies all but the last five bytes, so "second", written after "first",
        // is the key that gets cut.
        File.WriteAllBytes(slot, data[..(data.Length - 5)]);

        Scene scene = TestScene.Start(keepCloud: true);
        // The damaged load logs exactly one exception, which is why this test does not call
        // NoExceptions.
        Assert.Single(TestScene.exceptions);
        Assert.Equal(1, MyProfilePrefs.GetInt("first"));
        // The key lost in the cut reads back as the empty default.
        Assert.Equal("", MyProfilePrefs.GetString("second"));
        Assert.Contains("[MultiplayerPanel]", scene.Screen());
    }

    /// <summary>The built example run with launch options: what --logs, --startover, --touchInput and +connect_lobby change.</summary>
    [Fact]
    public void LaunchOptionsChangeWhatTheUserSees()
    {
        TestScene.Start();
        // These values are saved in the test process and read only by the child processes below.
        MyProfilePrefs.SetInt(GameEngine.PrefsKey_WinPointsMulti, 7);
        MyProfilePrefs.SetInt(GameEngine.PrefsKey_LastRank, 4);
        MyProfilePrefs.Save();

        string plain = RunExample("", TestScene.cloudDir);
        Assert.Contains("[AvatarPanel]", plain);
        Assert.Contains("Skill: 7", plain);
        Assert.Contains("Rank: 4", plain);
        // Without --logs, startup log lines stay out of the output, while the panel text still
        // shows.
        Assert.DoesNotContain("SteamPlatform.Initialize()", plain);
        Assert.DoesNotContain("MyProfilePrefs.Load -> Success!", plain);
        Assert.DoesNotContain("INIT INPUT", plain);

        string logs = RunExample("--logs", TestScene.cloudDir);
        Assert.Contains("SteamPlatform.Initialize()", logs);
        Assert.Contains("MyProfilePrefs.Load -> Success!", logs);
        Assert.Contains("Skill: 7", logs);
        Assert.DoesNotContain("INIT INPUT", logs);

        // --startover skips the successful load, so skill and rank show "---". --touchInput is
        // what makes "INIT INPUT" appear.
        string fresh = RunExample("--logs --startover --touchInput", TestScene.cloudDir);
        Assert.Contains("INIT INPUT", fresh);
        Assert.DoesNotContain("MyProfilePrefs.Load -> Success!", fresh);
        Assert.Contains("Skill: ---", fresh);
        Assert.Contains("Rank: ---", fresh);

        // The script shows the screen, taps OK, waits and shows it again. Splitting on "(OK)"
        // separates the text before the first "(OK)" from the text after it.
        string[] invited = RunExample("+connect_lobby 12345", TestScene.cloudDir, "show\ntap OK\nwait 1\nshow\n").Split("(OK)");
        Assert.Contains("Failed to enter lobby!", invited[0]);
        Assert.DoesNotContain("[TitlePanel]", invited[0]);
        Assert.Contains("[MultiplayerPanel]", invited[1]);
    }

    /// <summary>
    /// Runs example.dll from the test output folder under dotnet and feeds it commands followed by
    /// "quit". It returns all of stdout followed by all of stderr.
    /// </summary>
    static string RunExample(string args, string cloudDir, string commands = "show\n")
    {
        string dll = Path.Combine(AppContext.BaseDirectory, "example.dll");
        Assert.True(File.Exists(dll), dll);
        ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" " + args);
        info.RedirectStandardInput = true;
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        info.Environment["STEAM_CLOUD_DIR"] = cloudDir;
        using (Process process = Process.Start(info))
        {
            // Both streams are read before any input is written, so the child cannot stall on a
            // full output pipe.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(commands + "quit\n");
            // Closing stdin marks the end of the command script.
            process.StandardInput.Close();
            // On timeout the whole process tree is killed before the assert fails, so no child
            // process is left running.
            bool exited = process.WaitForExit(60000);
            if (!exited)
            {
                process.Kill(true);
            }
            Assert.True(exited, "example did not quit: " + args);
            Assert.Equal(0, process.ExitCode);
            return output.Result + error.Result;
        }
    }
}
