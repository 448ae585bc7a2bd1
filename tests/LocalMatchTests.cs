/*
 * Plays local two-player matches through the scene's command interface. It checks round counting,
 * the end and rematch panels, the return to the menus, environment changes between rounds and
 * where the back button sits. Lose is shared with the online tests: it keeps pressing one player's
 * chop keys until that player's lumberjack dies, which lets a test end a round on demand.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class LocalMatchTests
{
    /// <summary>
    /// The player chops into a branch with his own input until his lumberjack dies.
    /// </summary>
    internal static void Lose(Scene scene, int player)
    {
        TreeManager tree = scene.engine.environment.getTreeManager(player);
        while (tree.lumberJack.isAlive())
        {
            // Side codes match the press command below, where 1 sends Left and anything else sends
            // Right; other is the side opposite the lumberjack.
            int other = tree.lumberJack.isLeft ? 2 : 1;
            // The side is picked in three cases: the opposite side when branch 0 is there,
            // otherwise branch 1's side when that is nonzero, otherwise the lumberjack's own side.
            // For example, a lumberjack on the left with branch 0 at 2 presses Right; with branch
            // 0 at 1 and branch 1 at 0 it presses Left. The loop ends only once isAlive turns
            // false.
            int side = tree.GetBranch(0) == other ? other : tree.GetBranch(1) != 0 ? tree.GetBranch(1) : tree.lumberJack.isLeft ? 1 : 2;
            scene.Command("press " + player + (side == 1 ? " Left" : " Right"), TextWriter.Null);
        }
    }

    [Fact]
    public void LocalMatchIsPlayedToThreeWinsThenRematchAndBackToTheMenus()
    {
        Scene scene = TestScene.Start();
        scene.Command("tap LocalPlay", TextWriter.Null);
        for (int round = 1; round <= 4; round++)
        {
            // Each round starts after 4.5 s of running. Player 0 then chops once, which the final
            // screen shows as P1Score: 1.
            scene.Run(4.5f);
            Assert.Equal(round, scene.localMultiplayer.CurrentRound);
            scene.Command("press 0 Right", TextWriter.Null);
            // Player 1 loses rounds 1, 2 and 4 and player 0 loses round 3, so player 0 reaches
            // three wins in round 4 and the tallies read 3/3 and 1/3.
            Lose(scene, round == 3 ? 0 : 1);
            Assert.True(scene.engine.IsPanelActive(PanelId.EndMultiplayerGamePanel));
            if (round < 4)
            {
                Assert.True(scene.endPanel.roundOverBkg.activeSelf);
                scene.Command("tap Play", TextWriter.Null);
            }
        }
        string screen = scene.Screen();
        Assert.Contains("P1Wins: 3/3", screen);
        Assert.Contains("P2Wins: 1/3", screen);
        Assert.Contains("P1Score: 1", screen);
        Assert.Contains("Result1: You win", screen);
        Assert.Contains("Result2: You lose", screen);
        Assert.Equal(scene.engine.doneConditionColor, scene.endPanel.texts[2].Color);
        Assert.Equal(scene.engine.undoneConditionColor, scene.endPanel.texts[1].Color);
        Assert.True(scene.endPanel.gameOverBkg.activeSelf && scene.endPanel.pucharki[0].activeSelf);

        // Play after the final round opens the rematch panel. A rematch resets to round 1 with
        // fresh tallies, so one loss by player 0 shows P2Wins: 1/3 again.
        scene.Command("tap Play", TextWriter.Null);
        Assert.True(scene.engine.IsPanelActive(PanelId.RematchPanel));
        scene.Command("tap RematchYes", TextWriter.Null);
        scene.Run(4.5f);
        Assert.Equal(1, scene.localMultiplayer.CurrentRound);
        Lose(scene, 0);
        Assert.Contains("P2Wins: 1/3", scene.Screen());

        // Leaving brings back single-player mode with one player and shows the title and
        // multiplayer panels but not the avatar panel.
        scene.Command("tap LocalBack", TextWriter.Null);
        scene.Run(1f);
        screen = scene.Screen();
        Assert.Contains("[MultiplayerPanel]", screen);
        Assert.Contains("[TitlePanel]", screen);
        Assert.DoesNotContain("[AvatarPanel]", screen);
        Assert.Equal(GameMode.SinglePlayer, scene.engine.mode);
        Assert.Equal(1, scene.engine.environment.PlayerCount);
        TestScene.NoExceptions();
    }

    /// <summary>
    /// Leaving mid-round in the menu's environment leaves its tree unplayable; leaving in the
    /// count-down stops it.
    /// </summary>
    [Fact]
    public void LeavingAMatchLeavesNoPlayableTreeAndNoCountDown()
    {
        Scene scene = TestScene.Start();
        // Finds the lowest seed whose first System.Random draw in [0, 4) is 0, then seeds Unity's
        // Random with it so the run is repeatable.
        int seed = 0;
        while (new System.Random(seed).Next(0, 4) != 0)
        {
            seed++;
        }
        Random.InitState(seed);
        scene.Command("tap LocalPlay", TextWriter.Null);
        scene.Run(4.5f);
        TreeManager tree = scene.engine.environment.getTreeManager(0);
        scene.Command("tap LocalBack", TextWriter.Null);
        scene.Run(1f);
        // Leaving mid-round keeps the same tree manager in place; chopping on it afterward scores
        // nothing, and it has no network client.
        Assert.Same(tree, scene.engine.environment.getTreeManager(0));
        scene.Command("press 0 Left", TextWriter.Null);
        scene.Command("press 0 Right", TextWriter.Null);
        Assert.Equal(0, tree.Points);
        Assert.Null(tree.networkClient);

        // Leaving 1.5 s into the count-down and then waiting 3 s more passes the 4.5 s mark, yet
        // the in-game panel never becomes active.
        scene.Command("tap LocalPlay", TextWriter.Null);
        scene.Run(1.5f);
        scene.Command("tap LocalBack", TextWriter.Null);
        scene.Run(3f);
        Assert.False(scene.engine.IsPanelActive(PanelId.InGamePanel));
        TestScene.NoExceptions();
    }

    [Fact]
    public void EachRoundTakesAnotherEnvironmentAndRestartCountsFromOne()
    {
        Scene scene = TestScene.Start();
        List<string> environments = new List<string>();
        // Starts six rounds in a row. Each round must use an environment whose name differs from
        // the previous one, and the round number must go up by one each time.
        for (int round = 1; round <= 6; round++)
        {
            scene.localMultiplayer.StartMultiplayer();
            scene.Run(1f);
            environments.Add(scene.engine.environment.name);
            Assert.Equal(round, scene.localMultiplayer.CurrentRound);
        }
        for (int i = 1; i < environments.Count; i++)
        {
            Assert.NotEqual(environments[i - 1], environments[i]);
        }
        // After RestartGame, the next start counts from round 1 again.
        scene.localMultiplayer.RestartGame();
        scene.localMultiplayer.StartMultiplayer();
        Assert.Equal(1, scene.localMultiplayer.CurrentRound);
        TestScene.NoExceptions();
    }

    [Fact]
    public void BackButtonMovesDownOnScreensNarrowerThanThreeToTwo()
    {
        Scene scene = TestScene.Start();
        Vector3 wide = scene.localBackPanel.button.transform.parent.localPosition;
        // The first scene ran at the default resolution. Reloading at 1024×768, a 4:3 ratio
        // narrower than 3:2, moves the back button's parent from y 0 down to -6.088.
        scene = Scene.Load();
        Screen.SetResolution(1024, 768, false);
        scene.Run(0.1f);
        Assert.Equal(0f, wide.y);
        Assert.Equal(-6.088f, scene.localBackPanel.button.transform.parent.localPosition.y);
    }
}
