/*
 * Calls the end panel, opponent panel, Gametel, sharing and Steam overlay code directly on a
 * started scene. It checks the texts, colors, visibility and log lines they produce.
 */
using Steamworks;
using UnityEngine;
using Xunit;

public class PanelsTests
{
    /// <summary>The end panel after a network game's end and after a drawn local round; the opponent panel's info.</summary>
    [Fact]
    public void EndPanelAndOpponentPanelShowTheResult()
    {
        Scene scene = TestScene.Start();
        EndPanel end = scene.endPanel;
        Color done = scene.engine.doneConditionColor, undone = scene.engine.undoneConditionColor;
        scene.engine.mode = GameMode.NetworkMultiplayer;
        // The seven texts show the arguments in order, with win counts out of 3 and a dash in the
        // last one. For these values, texts 2 and 4 take the done color and texts 1 and 5 the
        // undone color.
        end.UpdateStats(40, 35, 3, 30, 12, 1, true, true);
        Assert.Equal(new[] { "40", "35", "3/3", "30", "12", "1/3", "-" }, System.Array.ConvertAll(end.texts, t => t.Text));
        Assert.Equal(new[] { undone, done, done, undone }, new[] { end.texts[1].Color, end.texts[4].Color, end.texts[2].Color, end.texts[5].Color });
        Assert.Equal("You win", end.winLoseTexts[0].Text);
        Assert.Equal(done, end.winLoseTexts[0].Color);
        Assert.False(end.winLoseTexts[1].gameObject.activeSelf);
        // A won network match shows the game-over background, only the first trophy and the row
        // holding the last text.
        Assert.True(end.gameOverBkg.activeSelf && !end.roundOverBkg.activeSelf);
        Assert.True(end.pucharki[0].activeSelf && !end.pucharki[1].activeSelf);
        Assert.True(end.texts[6].transform.parent.gameObject.activeSelf);

        scene.engine.mode = GameMode.LocalMultiplayer;
        end.playButton.controlIsEnabled = false;
        // With equal wins of 1, both win-count texts stay white; the first player's result reads
        // lose, the second's reads win, and both results are shown.
        end.UpdateStats(40, 5, 1, 30, 9, 1, false, false);
        Assert.Equal(Color.white, end.texts[2].Color);
        Assert.Equal(Color.white, end.texts[5].Color);
        Assert.Equal("You lose", end.winLoseTexts[0].Text);
        Assert.Equal(undone, end.winLoseTexts[0].Color);
        Assert.Equal("You win", end.winLoseTexts[1].Text);
        Assert.Equal(done, end.winLoseTexts[1].Color);
        Assert.True(end.winLoseTexts[1].gameObject.activeSelf);
        Assert.True(end.roundOverBkg.activeSelf && !end.gameOverBkg.activeSelf);
        // A round end re-enables the play button, which was disabled just before, and hides the
        // trophies and the last text's row.
        Assert.True(end.playButton.controlIsEnabled);
        Assert.False(end.pucharki[0].activeSelf || end.pucharki[1].activeSelf);
        Assert.False(end.texts[6].transform.parent.gameObject.activeSelf);

        Texture2D avatar = new Texture2D(64, 64);
        // An 18-character name is cut to its first 16 characters plus "...", while a short name is
        // kept whole.
        scene.opponentPanel.UpdateInfo(7, 3, "ABCDEFGHIJKLMNOPQR", avatar);
        Assert.Equal("7", scene.opponentPanel.bestScoreText.Text);
        Assert.Equal("3", scene.opponentPanel.winsScoreText.Text);
        Assert.Equal("ABCDEFGHIJKLMNOP...", scene.opponentPanel.playerNameText.text);
        Assert.Same(avatar, scene.opponentPanel.playerAvatar.material.mainTexture);
        scene.opponentPanel.UpdateInfo(1, 0, "Bob", avatar);
        Assert.Equal("Bob", scene.opponentPanel.playerNameText.text);
        TestScene.NoExceptions();
    }

    /// <summary>Gametel with no plug-in, the result image capture and the overlay log.</summary>
    [Fact]
    public void GametelIsEmptyShareCapturesAndOverlayIsLogged()
    {
        Scene scene = TestScene.Start();
        // Without a Gametel plug-in, key queries return false and no devices are listed;
        // registering for key events must not throw.
        Assert.False(Gametel.GetKey(0, Gametel.KEY_SELECT) || Gametel.GetKeyDown(Gametel.KEY_START) || Gametel.GetKeyUp(Gametel.KEY_ACTION_UP));
        Assert.Empty(Gametel.GetConnectedDevices());
        Gametel.RegisterKeyEvent("GameEngine");

        scene.socialHandler.shareResultImage("Result", "I won");
        // One frame after sharing, the log holds the sharing entry.
        Host.Frame();
        Assert.Contains("Sharing image!", TestScene.log);

        ((SteamPlatform)Platform.Current).AllowDebug = true;
        SteamFriends.ActivateGameOverlay("Friends");
        Host.Frame();
        int opened = TestScene.log.IndexOf("Steam Overlay has been activated");
        Assert.True(opened >= 0 && TestScene.log.IndexOf("Steam Overlay has been closed") > opened);
        TestScene.NoExceptions();
    }
}
