/*
 * Checks gamepad navigation by driving the menus with text commands. A joystick device is
 * selected, then axis and button commands move and submit the focused control. The asserts read
 * the focused name, the rendered screen, which panels are active, button states and outline
 * colors. Do, Push and Focus are the shared helpers; each test starts from a fresh TestScene and
 * ends by checking that nothing threw.
 */
using System.IO;
using TeamUtility.IO;
using UnityEngine;
using Xunit;

public class GamepadTests
{
    /// <summary>
    /// Runs each command in order and throws away its text output, so a test judges only the
    /// scene's state.
    /// </summary>
    static void Do(Scene scene, params string[] lines)
    {
        foreach (string line in lines)
        {
            scene.Command(line, TextWriter.Null);
        }
    }

    /// <summary>
    /// Each round deflects an axis and then releases it. The release keeps everything before the
    /// last space and adds 0, so "0 Vertical -1" sends "axis 0 Vertical -1" and then "axis 0
    /// Vertical 0". The release makes each push a fresh deflection rather than a held one. The
    /// input must contain a space.
    /// </summary>
    static void Push(Scene scene, string input, int times)
    {
        for (int i = 0; i < times; i++)
        {
            Do(scene, "axis " + input, "axis " + input.Substring(0, input.LastIndexOf(' ')) + " 0");
        }
    }

    static string Focus(Scene scene)
    {
        // Returns null when no control has gamepad focus, so asserts can compare names directly.
        return scene.gamepad.ActiveControl == null ? null : scene.gamepad.ActiveControl.name;
    }

    /// <summary>The stick moves focus (repeat while held, at once on reversal), Submit taps it; a panel brought in focuses its first button shown, or its remembered one.</summary>
    [Fact]
    public void StickMovesFocusSubmitTapsItAndPanelsGetTheirButtonBack()
    {
        Scene scene = TestScene.Start();
        // With the joystick chosen, the first downward tilt only gives focus to CreateLobby, which
        // the screen marks with "> (...)".
        Do(scene, "device joystick", "axis 0 Vertical -1");
        Assert.Equal("CreateLobby", Focus(scene));
        Assert.Contains("> (CreateLobby)", scene.Screen());
        // Holding the tilt for 0.2 s repeats the move one step, while the reversal below steps
        // back at once without that wait.
        scene.Run(0.2f);
        Assert.Equal("InviteFriend", Focus(scene));
        Do(scene, "axis 0 Vertical 1", "axis 0 Vertical 0");
        Assert.Equal("CreateLobby", Focus(scene));
        // Three steps down from CreateLobby reach Help, going through InviteFriend and LocalPlay
        // as the next test shows.
        Push(scene, "0 Vertical -1", 3);
        Assert.Equal("Help", Focus(scene));
        Do(scene, "press 0 Submit");
        // Submit does not bring the panel in during the same frame; it is active after 0.2 s of
        // running.
        Assert.False(scene.engine.IsPanelActive(PanelId.HelpPanel));
        scene.Run(0.2f);
        Assert.True(scene.engine.IsPanelActive(PanelId.HelpPanel));
        Assert.Equal("HelpNext", Focus(scene));
        Push(scene, "0 Horizontal 1", 1);
        Assert.Equal("HelpBack", Focus(scene));
        Do(scene, "tap HelpBack");
        Assert.Equal("QuickPlay", Focus(scene));
        // Bringing the panel in again restores HelpBack, the button focused when it was left,
        // rather than HelpNext.
        scene.engine.BringInPanel(PanelId.HelpPanel);
        Assert.Equal("HelpBack", Focus(scene));
        TestScene.NoExceptions();
    }

    /// <summary>The dead zone; player 1's stick and the D-pads count only while player 0's stick is still.</summary>
    [Fact]
    public void DeadZoneSecondStickAndDpads()
    {
        Scene scene = TestScene.Start();
        Do(scene, "device joystick");
        // The first push only gives focus to CreateLobby. A push to -0.6 then leaves it there
        // while -0.7 moves it, so the edge of the dead zone lies between those two magnitudes.
        Push(scene, "0 Vertical -1", 1);
        Push(scene, "0 Vertical -0.6", 1);
        Assert.Equal("CreateLobby", Focus(scene));
        Push(scene, "0 Vertical -0.7", 1);
        Assert.Equal("InviteFriend", Focus(scene));
        // Player 1's stick and player 0's D-pad each step once while player 0's stick rests,
        // taking focus from InviteFriend through LocalPlay to Help. Player 1's D-pad up then steps
        // back to LocalPlay.
        Push(scene, "1 Vertical -1", 1);
        Push(scene, "0 DPADVertical -1", 1);
        Assert.Equal("Help", Focus(scene));
        Push(scene, "1 DPADVertical 1", 1);
        Assert.Equal("LocalPlay", Focus(scene));
        // Player 1's stick is held down directly, yet player 0's stick pointing up takes
        // precedence and moves focus up to InviteFriend.
        Input.SetAxis(InputAdapter.Instance.GetNameId("Vertical", 1), -1f);
        Do(scene, "axis 0 Vertical 1");
        Assert.Equal("InviteFriend", Focus(scene));
        TestScene.NoExceptions();
    }

    /// <summary>A repeat button is pressed on Submit down and runs on Submit up; the mouse takes the outline off the focus, the joystick puts it back.</summary>
    [Fact]
    public void RepeatButtonPressAndReleaseAndMouseRemovesOutline()
    {
        Scene scene = TestScene.Start();
        UIButton help = scene.buttons["Help"];
        UIButton next = scene.buttons["HelpNext"];
        Material look = next.GetComponent<Renderer>().material;
        help.repeat = true;
        Do(scene, "device joystick");
        // Of the four pushes, the first focuses CreateLobby and the next three reach Help.
        Push(scene, "0 Vertical -1", 4);
        string submit = InputAdapter.Instance.GetNameId("Submit", 0);
        Input.SetButton(submit, true);
        // While Submit is held, the repeat button stays ACTIVE and its action has not run yet.
        scene.Run(0.3f);
        Assert.Equal(UIButton.CONTROL_STATE.ACTIVE, help.controlState);
        Assert.False(scene.engine.IsPanelActive(PanelId.HelpPanel));
        // Releasing Submit and running one frame runs the action: the panel comes in with HelpNext
        // focused, in OVER state and outlined.
        Input.SetButton(submit, false);
        Host.Frame();
        Assert.True(scene.engine.IsPanelActive(PanelId.HelpPanel));
        Assert.Equal(UIButton.CONTROL_STATE.OVER, next.controlState);
        Assert.Equal(scene.gamepad.outlineColor, look.color);
        Do(scene, "device mouse");
        Assert.Equal(scene.gamepad.defaultColor, look.color);
        Assert.Equal(UIButton.CONTROL_STATE.NORMAL, next.controlState);
        // With the mouse as the device, a stick push leaves the focus on HelpNext.
        Push(scene, "0 Horizontal 1", 1);
        Assert.Equal("HelpNext", Focus(scene));
        Do(scene, "device joystick");
        Assert.Equal(scene.gamepad.outlineColor, look.color);
        TestScene.NoExceptions();
    }

    /// <summary>Help paging moves focus to the visible paging button and points the back button's links at it.</summary>
    [Fact]
    public void HelpPagingKeepsBackLinkedToTheVisiblePagingButton()
    {
        Scene scene = TestScene.Start();
        HelpPanel help = scene.helpPanel;
        Do(scene, "device joystick", "tap Help");
        // On the first help page, the back button's left link points at HelpNext.
        Assert.Same(help.nextBtn.gameObject, help.backBtn.gamepadCompass.nextLeft);
        // Tapping HelpNext shows the second page and moves focus to HelpPrev.
        Do(scene, "tap HelpNext");
        Assert.Equal("HelpPrev", Focus(scene));
        Assert.True(help.helpPanel_2.gameObject.activeSelf);
        Push(scene, "0 Horizontal 1", 1);
        Assert.Equal("HelpBack", Focus(scene));
        Push(scene, "0 Horizontal -1", 1);
        Assert.Equal("HelpPrev", Focus(scene));
        // Submitting on HelpPrev hides HelpPrev and moves focus to HelpNext, and both side links
        // of the back button now point at it.
        Do(scene, "press 0 Submit");
        scene.Run(0.2f);
        Assert.Equal("HelpNext", Focus(scene));
        Assert.False(help.prevBtn.gameObject.activeSelf);
        Assert.Same(help.nextBtn.gameObject, help.backBtn.gamepadCompass.nextLeft);
        Assert.Same(help.nextBtn.gameObject, help.backBtn.gamepadCompass.nextRight);
        TestScene.NoExceptions();
    }
}
