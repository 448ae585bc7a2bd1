// The host's part: builds the game's scene as the editor would have saved it (the objects, their
// components and the inspector fields the scripts wire each other through; blank art), runs frames
// and turns typed lines into input. It holds no game logic.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using TeamUtility.IO;

/// <summary>
/// Holds the objects the build wires together so that Command and Show can reach them later. Build
/// fills every field except menu's scene link, which points back here for MenuHost.
/// </summary>
public class Scene
{
    public GameObject root;
    public GameEngine engine;
    public MultiplayerScene multiplayerScene;
    public MultiplayerManager multiplayerManager;
    public TimbermanServer server;
    public LocalMultiplayer localMultiplayer;
    public StripeManagerMulti stripe;
    public AvatarPanel avatarPanel;
    public EndPanel endPanel;
    public OpponentPanel opponentPanel;
    public HelpPanel helpPanel;
    public LocalMultiplayerBackButtonPanel localBackPanel;
    public SocialHandler socialHandler;
    public UIGamepadManager gamepad;
    public MenuHost menu;
    /// <summary>
    /// Button fills this map, keyed by each button's object name without regard to case; it is what
    /// "tap" looks names up in. A second button with the same name would replace the first entry.
    /// </summary>
    public readonly Dictionary<string, UIButton> buttons = new Dictionary<string, UIButton>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A fresh play session: the engine's domain reload, then the scene built and started.
    /// </summary>
    public static Scene Load()
    {
        // The reload runs on the game's assembly before the new Scene or any of its objects is
        // made.
        Host.Reload(typeof(GameEngine).Assembly);
        Scene scene = new Scene();
        scene.Build();
        return scene;
    }

    void Build()
    {
        root = new GameObject("Scene");
        root.SetActive(false);

        GameObject camera = Child(root, "Main Camera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        Child(root, "SteamManager").AddComponent<SteamManager>();

        GameObject ui = Child(root, "UI");
        ui.AddComponent<UIManager>();
        gamepad = ui.AddComponent<UIGamepadManager>();
        ui.AddComponent<InputAdapter>();

        GameObject touch = Child(root, "Touch");
        SceneTouch sceneTouch = touch.AddComponent<SceneTouch>();
        sceneTouch.mouseInput = Child(touch, "MouseInput");
        // Both touch sources and the debugger are created inactive. Only the MouseInput object
        // under Touch starts out active.
        sceneTouch.win7touches = Inactive(Child(touch, "Win7Touches")).AddComponent<TouchScript.InputSources.Win7TouchInput>();
        sceneTouch.win8touches = Inactive(Child(touch, "Win8Touches")).AddComponent<TouchScript.InputSources.Win8TouchInput>();
        sceneTouch.touchDebugger = Inactive(Child(touch, "TouchDebugger"));

        engine = Child(root, "GameEngine").AddComponent<GameEngine>();
        gamepad.gameEngine = engine;
        engine.clickSound = engine.gameObject.AddComponent<AudioSource>();

        GameObject multi = Child(root, "Multiplayer");
        multiplayerManager = multi.AddComponent<MultiplayerManager>();
        server = multi.AddComponent<TimbermanServer>();
        multiplayerScene = multi.AddComponent<MultiplayerScene>();
        stripe = multi.AddComponent<StripeManagerMulti>();
        localMultiplayer = multi.AddComponent<LocalMultiplayer>();
        socialHandler = multi.AddComponent<SocialHandler>();
        menu = multi.AddComponent<MenuHost>();
        // Each cross-reference is set while the hierarchy is still asleep, so no script sees a
        // null partner when it wakes.
        menu.scene = this;
        multiplayerManager.multiplayerScene = multiplayerScene;
        multiplayerScene.multiManager = multiplayerManager;
        multiplayerScene.stripeManager = stripe;
        localMultiplayer.multiplayerScene = multiplayerScene;
        engine.multiplayerScene = multiplayerScene;
        engine.localMultiplayer = localMultiplayer;

        // BuildPanels uses the engine, multiplayerScene, localMultiplayer and menu created above.
        // BuildPrefabs fills engine's prefab arrays and its first environment before the root is
        // woken.
        BuildPanels();
        BuildPrefabs();

        root.SetActive(true);
    }

    void BuildPanels()
    {
        // Panel stores each panel at (int)id and Show casts indexes back to PanelId. Both rely on
        // PanelId's values running from 0 to count - 1.
        engine.panels = new UIPanel[Enum.GetValues(typeof(PanelId)).Length];
        foreach (PanelId id in Enum.GetValues(typeof(PanelId)))
        {
            Panel(id, root);
        }
        // This panel is made active, unlike the PanelId panels. OnLocalMultiplayerEnded sets it
        // active again.
        engine.rightAlignedButtonPanel = Child(root, "RightAlignedButtonPanel").AddComponent<UIPanel>();
        Text(engine.panels[(int)PanelId.TitlePanel].gameObject, "Title").Text = "Lumberjack duel";

        GameObject gray = engine.panels[(int)PanelId.GrayPanel].gameObject;
        multiplayerScene.statusMsg = Text(gray, "Status");

        GameObject mpPanel = engine.panels[(int)PanelId.MultiplayerPanel].gameObject;
        // Column links these six buttons top to bottom for the gamepad in the order listed, with
        // no wrap from Back to QuickPlay.
        Column(Button(mpPanel, "QuickPlay", multiplayerScene, "QuickPlay"),
            Button(mpPanel, "CreateLobby", multiplayerScene, "CreateLobby"),
            Button(mpPanel, "InviteFriend", multiplayerScene, "InviteFriend"),
            Button(mpPanel, "LocalPlay", localMultiplayer, "StartMultiplayer"),
            Button(mpPanel, "Help", menu, "ShowHelp"),
            Button(mpPanel, "Back", multiplayerScene, "BackFromMultiplayer"));

        GameObject lobby = engine.panels[(int)PanelId.LobbyPanel].gameObject;
        engine.lobbyPanel = lobby.AddComponent<LobbyPanel>();
        // The same Ready button is the lobby's hover target and the scene's ready toggle.
        UIButton ready = Button(lobby, "Ready", multiplayerScene, "ToggleReady");
        engine.lobbyPanel.buttonToHover = ready.gameObject;
        multiplayerScene.readyToggleBtn = ready;

        // The avatars panel is up for the whole online session: its button leaves at any time.
        GameObject avatars = engine.panels[(int)PanelId.AvatarsPanel].gameObject;
        // The gamepad column runs from the lobby panel into the avatars panel: Leave's down
        // neighbour is LeaveMatch.
        Column(ready, Button(lobby, "Leave", multiplayerScene, "LeaveLobby"), Button(avatars, "LeaveMatch", multiplayerScene, "LeaveLobby"));
        // Each array holds one slot per player. Index i is filled from the child named "Player" +
        // (i + 1), so slot 0 is Player1.
        multiplayerScene.avatarRenderer = new Renderer[2];
        multiplayerScene.avatarNames = new TextMesh[2];
        multiplayerScene.avatarSkill = new SpriteText[2];
        multiplayerScene.avatarRank = new SpriteText[2];
        multiplayerScene.avatarReadyText = new SpriteText[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject player = Child(avatars, "Player" + (i + 1));
            multiplayerScene.avatarRenderer[i] = Child(player, "Avatar").AddComponent<Renderer>();
            multiplayerScene.avatarNames[i] = Child(player, "Name").AddComponent<TextMesh>();
            multiplayerScene.avatarRank[i] = Text(player, "Rank");
            multiplayerScene.avatarSkill[i] = Text(Child(player, "SkillGroup"), "Skill");
            multiplayerScene.avatarReadyText[i] = Text(player, "Ready");
        }
        multiplayerScene.player2Rank = Child(avatars, "Player2RankLabel").AddComponent<Renderer>();
        multiplayerScene.player2SKill = Child(avatars, "Player2SkillLabel").AddComponent<Renderer>();
        multiplayerScene.avatarDefaultTex = new Texture2D(64, 64);

        // The OpponentPanel script sits on its own holder under root, outside the panel it fills,
        // so its active state does not follow that panel's. AvatarPanel, EndPanel, HelpPanel and
        // LocalMultiplayerBackButtonPanel are set up the same way.
        GameObject opponentHolder = Child(root, "OpponentPanelScript");
        opponentPanel = opponentHolder.AddComponent<OpponentPanel>();
        multiplayerScene.opponentPanel = opponentPanel;
        GameObject opponent = engine.panels[(int)PanelId.OpponentPanel].gameObject;
        opponentPanel.bestScoreText = Text(opponent, "Rank");
        opponentPanel.winsScoreText = Text(opponent, "Skill");
        opponentPanel.playerNameText = Child(opponent, "Name").AddComponent<TextMesh>();
        opponentPanel.playerAvatar = Child(opponent, "Avatar").AddComponent<Renderer>();

        GameObject avatarHolder = Child(root, "AvatarPanelScript");
        avatarPanel = avatarHolder.AddComponent<AvatarPanel>();
        engine.avatarPanel = avatarPanel;
        avatarPanel.panel = engine.panels[(int)PanelId.AvatarPanel];
        GameObject avatar = avatarPanel.panel.gameObject;
        avatarPanel.nameValue = Child(avatar, "Name").AddComponent<TextMesh>();
        avatarPanel.rankValue = Text(avatar, "Rank");
        avatarPanel.skillValue = Text(Child(avatar, "SkillGroup"), "Skill");
        avatarPanel.avatarRenderer = Child(avatar, "Avatar").AddComponent<Renderer>();

        GameObject endHolder = Child(root, "EndPanelScript");
        endPanel = endHolder.AddComponent<EndPanel>();
        engine.endMuliplayerPanel = endPanel;
        endPanel.panel = engine.panels[(int)PanelId.EndMultiplayerGamePanel];
        GameObject end = endPanel.panel.gameObject;
        string[] endTexts = { "P1Best", "P1Score", "P1Wins", "P2Best", "P2Score", "P2Wins" };
        // There are seven slots. Indexes 0 to 5 take the six names in order (0 is P1Best, 5 is
        // P2Wins), and index 6 is RankChange inside its group.
        endPanel.texts = new SpriteText[7];
        for (int i = 0; i < 6; i++)
        {
            endPanel.texts[i] = Text(end, endTexts[i]);
        }
        endPanel.texts[6] = Text(Child(end, "RankChangeGroup"), "RankChange");
        endPanel.gameOverBkg = Child(end, "GameOver");
        endPanel.roundOverBkg = Child(end, "RoundOver");
        endPanel.pucharki = new GameObject[] { Child(end, "Trophy1"), Child(end, "Trophy2") };
        endPanel.winLoseTexts = new SpriteText[] { Text(end, "Result1"), Text(end, "Result2") };
        // Play calls GameEngine.EndPanelPlay, which branches between local and online play.
        endPanel.playButton = Button(end, "Play", engine, "EndPanelPlay");

        GameObject rematch = engine.panels[(int)PanelId.RematchPanel].gameObject;
        Row(Button(rematch, "RematchYes", multiplayerScene, "RematchYes"), Button(rematch, "RematchNo", multiplayerScene, "RematchNo"));
        // OK is only registered in the button map; nothing else keeps a reference to it.
        Button(engine.panels[(int)PanelId.MessagePanel].gameObject, "OK", multiplayerScene, "MessagePanelOK");

        GameObject warmup = engine.panels[(int)PanelId.WarmupPanel].gameObject;
        engine.warmupPanel = warmup.AddComponent<WarmupPanel>();
        engine.warmupPanel.roundText = Text(warmup, "Round");
        engine.warmupPanel.countText = Text(warmup, "Count");

        GameObject helpHolder = Child(root, "HelpPanelScript");
        helpPanel = helpHolder.AddComponent<HelpPanel>();
        GameObject help = engine.panels[(int)PanelId.HelpPanel].gameObject;
        helpPanel.helpPanel_1 = Child(help, "Page1").AddComponent<UIPanel>();
        // Only Page1 is active at start; Page2 is created inactive.
        helpPanel.helpPanel_2 = Inactive(Child(help, "Page2")).AddComponent<UIPanel>();
        Text(helpPanel.helpPanel_1.gameObject, "Text").Text = "Chop left or right; keep away from the branches.";
        Text(helpPanel.helpPanel_2.gameObject, "Text").Text = "Chop faster than your opponent to push the stripe to his side.";
        helpPanel.nextBtn = Button(help, "HelpNext", helpPanel, "NextButton");
        helpPanel.prevBtn = Button(help, "HelpPrev", helpPanel, "PrevButton");
        helpPanel.backBtn = Button(help, "HelpBack", menu, "HideHelp");
        // From either page button, moving right on the gamepad goes to HelpBack.
        helpPanel.nextBtn.gamepadCompass.nextRight = helpPanel.backBtn.gameObject;
        helpPanel.prevBtn.gamepadCompass.nextRight = helpPanel.backBtn.gameObject;

        GameObject localBackHolder = Child(root, "LocalMultiplayerBackButtonPanelScript");
        localBackPanel = localBackHolder.AddComponent<LocalMultiplayerBackButtonPanel>();
        localBackPanel.panel = engine.panels[(int)PanelId.LocalMultiplayerBackButtonPanel];
        localBackPanel.button = Button(localBackPanel.panel.gameObject, "LocalBack", localMultiplayer, "EndMultiplayer");
    }

    void BuildPrefabs()
    {
        // One Rip prefab is shared by all four environments.
        GameObject rip = Host.CreatePrefab("Rip");
        engine.treePrefab = Host.CreatePrefab("Tree");
        engine.treePrefab.AddComponent<TreeManager>();
        engine.treePrefab.AddComponent<Renderer>();

        // Each environment gets two tree positions at local x -3 and +3. In multiplayer,
        // InitializeExtraTrees moves tree i to treePosition[i], so player 1's tree stands on the
        // left.
        engine.environmentPrefabs = new GameObject[4];
        for (int i = 0; i < engine.environmentPrefabs.Length; i++)
        {
            GameObject prefab = Host.CreatePrefab("Environment" + i);
            Environment environment = prefab.AddComponent<Environment>();
            environment.ripPrefab = rip;
            environment.treePosition = new Transform[2];
            for (int t = 0; t < 2; t++)
            {
                GameObject position = Host.CreatePrefab("TreePosition" + t);
                position.transform.parent = prefab.transform;
                position.transform.localPosition = new Vector3(t == 0 ? -3f : 3f, 0f, 0f);
                environment.treePosition[t] = position.transform;
            }
            engine.environmentPrefabs[i] = prefab;
        }

        // initCurrentTimber falls back to prefab 0 for any lumber id outside 0 to 1.
        // CheckUnlockedTimbermansNumber counts out of this length, 2.
        engine.lumberjackPrefabs = new GameObject[2];
        for (int i = 0; i < engine.lumberjackPrefabs.Length; i++)
        {
            GameObject prefab = Host.CreatePrefab("Lumberjack" + i);
            prefab.AddComponent<Lumberjack>();
            prefab.AddComponent<Renderer>();
            prefab.AddComponent<Collider>();
            engine.lumberjackPrefabs[i] = prefab;
        }
        engine.grayTimberTexture = new Texture2D(2, 2);
        // The scene's own environment comes from prefab 0, while GameEngine's liveEnvironmentId
        // stays -1. Update therefore passes it no input, and the first
        // InitializeEnvironmentTimberObjects replaces it.
        engine.environment = ((GameObject)UnityEngine.Object.Instantiate(engine.environmentPrefabs[0])).GetComponent<Environment>();
    }

    /// <summary>
    /// Each helper object is a new GameObject placed under its parent's transform.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>
    /// Returns the same object so that calls can be chained. Components added afterwards sit on an
    /// inactive object.
    /// </summary>
    static GameObject Inactive(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Every PanelId panel starts inactive under root and is stored at its enum index.
    /// </summary>
    void Panel(PanelId id, GameObject parent)
    {
        GameObject go = Inactive(Child(parent, id.ToString()));
        engine.panels[(int)id] = go.AddComponent<UIPanel>();
    }

    /// <summary>
    /// Each text gets its own child with a Renderer and a SpriteText. Callers either set its Text
    /// or store it in a script field.
    /// </summary>
    static SpriteText Text(GameObject parent, string name)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<Renderer>();
        return go.AddComponent<SpriteText>();
    }

    /// <summary>
    /// Every button calls method on target by name, gets a compass for Column and Row to link, and
    /// is registered for "tap" under its object name.
    /// </summary>
    UIButton Button(GameObject parent, string name, MonoBehaviour target, string method)
    {
        GameObject go = Child(parent, name);
        go.AddComponent<Renderer>();
        UIButton button = go.AddComponent<UIButton>();
        button.scriptWithMethodToInvoke = target;
        button.methodToInvoke = method;
        button.gamepadCompass = go.AddComponent<UIGamepadCompass>();
        buttons[name] = button;
        return button;
    }

    /// <summary>
    /// For buttons A, B and C, this sets A.down to B, B.up to A, B.down to C and C.up to B. The
    /// ends get no links outward, and a single button gets no links at all.
    /// </summary>
    static void Column(params UIButton[] column)
    {
        for (int i = 1; i < column.Length; i++)
        {
            column[i - 1].gamepadCompass.nextDown = column[i].gameObject;
            column[i].gamepadCompass.nextUp = column[i - 1].gameObject;
        }
    }

    /// <summary>
    /// Links the pair both ways: left's right neighbour and right's left neighbour.
    /// </summary>
    static void Row(UIButton left, UIButton right)
    {
        left.gamepadCompass.nextRight = right.gameObject;
        right.gamepadCompass.nextLeft = left.gameObject;
    }

    /// <summary>
    /// Runs frames for that much game time.
    /// </summary>
    public void Run(float seconds)
    {
        // Rounds the time to whole steps and runs at least one frame. For a 0.02 s step, 2 s gives
        // 100 frames, and 0 or a negative time still gives 1.
        int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / Host.timeStep));
        for (int i = 0; i < frames; i++)
        {
            Host.Frame();
        }
    }

    /// <summary>
    /// One typed line; false once the user quits.
    /// </summary>
    public bool Command(string line, TextWriter output)
    {
        // Splits on spaces and tabs and drops empty pieces. A blank line does nothing and keeps
        // the loop going.
        string[] words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return true;
        }
        try
        {
            // The command word is matched without regard to case. A missing argument ends in
            // IndexOutOfRangeException and a bad number in FormatException, and both print Usage.
            // Any other exception is not caught here.
            switch (words[0].ToLowerInvariant())
            {
                case "quit":
                    return false;
                case "show":
                    Show(output);
                    break;
                case "wait":
                    // Parsed in the invariant culture, so the decimal mark is always '.'.
                    Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                    break;
                case "tap":
                    UIButton button;
                    // An unknown name prints the known names. An inactive button, or a Tap that
                    // returns false, prints the second message. In every case one frame still
                    // runs.
                    if (!buttons.TryGetValue(words[1], out button))
                    {
                        output.WriteLine("No button " + words[1] + "; buttons: " + string.Join(", ", buttons.Keys));
                    }
                    else if (!button.gameObject.activeInHierarchy || !UIManager.instance.Tap(button))
                    {
                        output.WriteLine(words[1] + " is not there or input is blocked");
                    }
                    Host.Frame();
                    break;
                case "press":
                    // The player number comes first, then the input name, and GetNameId maps the
                    // pair to an input id. The button is held for one frame and released for the
                    // next, so both the press and the release are seen.
                    string input = InputAdapter.Instance.GetNameId(words[2], int.Parse(words[1]));
                    Input.SetButton(input, true);
                    Host.Frame();
                    Input.SetButton(input, false);
                    Host.Frame();
                    break;
                case "axis":
                    // The axis value is set for one frame and is not set back here afterwards.
                    Input.SetAxis(InputAdapter.Instance.GetNameId(words[2], int.Parse(words[1])), float.Parse(words[3], CultureInfo.InvariantCulture));
                    Host.Frame();
                    break;
                case "device":
                    // Any word other than "joystick" selects keyboard and mouse.
                    InputAdapter.Instance.JoystickPluged = words[1].ToLowerInvariant() == "joystick";
                    InputAdapter.Instance.SetDevice(InputAdapter.Instance.JoystickPluged ? InputDevice.Joystick : InputDevice.KeyboardAndMouse);
                    Host.Frame();
                    break;
                case "click":
                    // The x coordinate is typed in and y is mid-screen. The left button goes down
                    // for one frame and up for the next.
                    Input.mousePosition = new Vector3(float.Parse(words[1], CultureInfo.InvariantCulture), Screen.height / 2f, 0f);
                    Input.SetMouseButton(0, true);
                    Host.Frame();
                    Input.SetMouseButton(0, false);
                    Host.Frame();
                    break;
                default:
                    output.WriteLine(Usage);
                    break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine(Usage);
        }
        // Every command except quit keeps the loop running, errors included.
        return true;
    }

    const string Usage = "Commands: tap <button>, press <player> <input>, axis <player> <axis> <value>, device joystick|mouse, click <x>, wait <seconds>, show, quit";

    /// <summary>
    /// The screen: each panel that is in, with its texts and buttons; '>' marks the gamepad focus.
    /// </summary>
    public void Show(TextWriter output)
    {
        // Panels are listed in PanelId order. A panel is listed only if it is active in the
        // hierarchy.
        for (int i = 0; i < engine.panels.Length; i++)
        {
            if (engine.panels[i].gameObject.activeInHierarchy)
            {
                output.WriteLine("[" + (PanelId)i + "]");
                ShowChildren(engine.panels[i].transform, output);
            }
        }
        // Before any environment exists, only the panels are shown.
        if (engine.environment != null)
        {
            for (int i = 0; i < engine.environment.PlayerCount; i++)
            {
                TreeManager tree = engine.environment.getTreeManager(i);
                string branches = "";
                for (int level = 0; level < 4; level++)
                {
                    // The branch value picks a character: 0 gives '-', 1 gives 'L' and 2 gives
                    // 'R'. Levels 0, 1, 0 and 2 read " - L - R".
                    branches += " " + "-LR"[tree.GetBranch(level)];
                }
                // A lumberjack is printed as none, dead, or the side he stands on.
                output.WriteLine(string.Format("Tree {0}: points {1}, lumberjack {2}, branches from his level up:{3}", i + 1, tree.Points,
                    tree.lumberJack == null ? "none" : tree.lumberJack.isAlive() ? (tree.lumberJack.isLeft ? "left" : "right") : "dead", branches));
            }
            if (engine.environment.isMultiplayer)
            {
                // The stripe line appears only for a multiplayer environment.
                output.WriteLine(string.Format(CultureInfo.InvariantCulture, "Stripe: {0:0.00} (0 kills player 1, 1 kills player 2)", multiplayerScene.GetServerEnergy));
            }
        }
    }

    /// <summary>
    /// Walks depth-first and skips any inactive child together with its whole subtree. All lines
    /// share one indent, whatever the depth.
    /// </summary>
    void ShowChildren(Transform parent, TextWriter output)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            SpriteText text = child.GetComponent<SpriteText>();
            TextMesh mesh = child.GetComponent<TextMesh>();
            UIButton button = child.GetComponent<UIButton>();
            // A SpriteText with empty text falls through to the TextMesh and button checks. An
            // empty text child with neither prints nothing, but its children are still walked.
            if (text != null && !string.IsNullOrEmpty(text.Text))
            {
                output.WriteLine("  " + child.name + ": " + text.Text);
            }
            else if (mesh != null)
            {
                output.WriteLine("  " + child.name + ": " + mesh.text);
            }
            else if (button != null)
            {
                // The '>' mark appears only while a joystick is in use and this button holds the
                // gamepad focus.
                output.WriteLine((InputAdapter.IsUsingJoystick() && gamepad.ActiveControl == child.gameObject ? "> " : "  ") + "(" + child.name + ")" + (button.controlIsEnabled ? "" : " disabled"));
            }
            ShowChildren(child, output);
        }
    }
}

/// <summary>
/// The host's stand-in for the absent single-player menu's help button: it calls the help panel's
/// OnShow, so the focus lands on a shown button, and brings it in; its back button takes it out.
/// </summary>
public class MenuHost : MonoBehaviour
{
    /// <summary>
    /// Set by Scene.Build when it adds this component.
    /// </summary>
    public Scene scene;

    public void ShowHelp()
    {
        scene.helpPanel.OnShow();
        GameEngine.Instance.BringInPanel(PanelId.HelpPanel);
    }

    public void HideHelp()
    {
        // Bringing the multiplayer panel back in moves the gamepad focus to that panel's
        // remembered button, or else to its first button.
        GameEngine.Instance.DismissPanel(PanelId.HelpPanel);
        GameEngine.Instance.BringInPanel(PanelId.MultiplayerPanel);
    }
}
