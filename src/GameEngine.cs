using UnityEngine;
using System.Collections;
using Achievement;

/// <summary>
/// The game's root object: starts the platform, holds the panels and the live environment, keeps
/// the profile counters and runs the local two-player rounds (it is the trees' network client
/// there, sending nothing).
/// </summary>
public class GameEngine : MonoBehaviour, IGameEngine, INetworkClient
{
	static GameEngine instance;
	public static GameEngine Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<GameEngine>();
			}
			return instance;
		}
	}

	#region prefs keys
	public const string PrefsKey_BestPointsMulti = "timber_bestpointsMP";
	public const string PrefsKey_WinPointsMulti = "timber_winpointsMP";
	public const string PrefsKey_TotalMultiWins = "timber_totalwinsMP";
	public const string PrefsKey_TotalOnlinePoints = "timber_totalpointsMP";
	public const string PrefsKey_TotalOnlineRounds = "timber_totalroundsMP";
	public const string PrefsKey_CurrentLumber = "timber_currentlumber";
	public const string PrefsKey_LumberUnlocked = "timber_lumberunlocked";
	public const string PrefsKey_LastRank = "timber_lastrank";
	public const string PrefsKey_LastSkill = "timber_lastskill";
	#endregion

	/// <summary>
	/// One panel per PanelId, indexed by the enum's value, so the array follows the enum's order.
	/// </summary>
	public UIPanel[] panels;
	public UIPanel rightAlignedButtonPanel;
	public WarmupPanel warmupPanel;
	public LobbyPanel lobbyPanel;
	public EndPanel endMuliplayerPanel;
	public AvatarPanel avatarPanel;
	public MultiplayerScene multiplayerScene;
	public LocalMultiplayer localMultiplayer;
	public AudioSource clickSound;

	/// <summary>
	/// Environment prefabs by id; id -1, the menu's environment, is the first one.
	/// </summary>
	public GameObject[] environmentPrefabs;
	public GameObject treePrefab;
	/// <summary>
	/// Lumberjack prefabs by lumber id.
	/// </summary>
	public GameObject[] lumberjackPrefabs;
	public Texture grayTimberTexture;
	public Environment environment;

	public GameMode mode = GameMode.SinglePlayer;
	public Color doneConditionColor = Color.green;
	public Color undoneConditionColor = Color.red;
	public Vector3 multiplayerGravity = new Vector3(0f, -9.81f, 0f);
	public bool wasLocalMultiplayer;

	public event System.Action envInitialized;

	/// <summary>
	/// The prefab id of the live environment, -1 until one is built: the scene's own is replaced
	/// by the first build.
	/// </summary>
	int liveEnvironmentId = -1;
	int environmentId = -1;
	int environmentSeed;
	bool handOnFirstEnvironment;
	bool menusHeld;

	PanelId lastPanel;
	GameObject[] lastFocusedButtons = new GameObject[System.Enum.GetValues(typeof(PanelId)).Length];

	int[] localWins = new int[2];
	int[] localBest = new int[2];
	bool localRoundOver;
	IEnumerator localWarmup;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		Platform.Initialize();
	}

	void Update()
	{
		if (environment != null && liveEnvironmentId >= 0)
		{
			environment.HandleInput();
		}
	}

	/// <summary>
	/// Called by the platform once its subsystems exist: loads the profile and prepares the menu's
	/// one-tree environment, whose first initialization is handed on to the scene here.
	/// </summary>
	public void Initialize()
	{
		MyProfilePrefs.Initialize();
		handOnFirstEnvironment = true;
		multiplayerScene.PrepareScene(-1, -1, false, GameMode.SinglePlayer);
	}

	/// <summary>
	/// A launch that joins a lobby at once does not show the menus over the first environment; they
	/// stay held until the joined lobby's scene is shown, or come as at start once the join fails.
	/// </summary>
	public void StopShowMainMenu()
	{
		handOnFirstEnvironment = false;
		menusHeld = true;
	}

	#region Panels

	public void BringInPanel(PanelId id, System.Action onDone = null)
	{
		panels[(int)id].BringIn();
		lastPanel = id;
		if (id == PanelId.MessagePanel)
		{
			UIManager.instance.blockInputHard = false;
		}
		// A panel's remembered button takes the gamepad focus, else its first button shown.
		GameObject focus = lastFocusedButtons[(int)id];
		UIButton firstButton = panels[(int)id].GetComponentInChildren<UIButton>();
		if (focus == null && firstButton != null)
		{
			focus = firstButton.gameObject;
		}
		if (focus != null && UIGamepadManager.Exists())
		{
			UIGamepadManager.instance.HoverFocusTo(focus, false);
		}
		if (onDone != null)
		{
			onDone();
		}
	}

	public void DismissPanel(PanelId id, System.Action onDone = null)
	{
		panels[(int)id].Dismiss();
		// The black panel goes once a prepared scene is shown, which ends the wait that blocked input.
		if (id == PanelId.BlackPanel)
		{
			UIManager.instance.blockInputHard = false;
			menusHeld = false;
		}
		// The message of a failed launch join goes: the menus are built as at start.
		else if (id == PanelId.MessagePanel && menusHeld)
		{
			menusHeld = false;
			handOnFirstEnvironment = true;
			multiplayerScene.PrepareScene(-1, -1, false, GameMode.SinglePlayer);
		}
		if (onDone != null)
		{
			onDone();
		}
	}

	public void DismissActivePanels()
	{
		for (int i = 0; i < panels.Length; i++)
		{
			if (IsPanelActive((PanelId)i))
			{
				DismissPanel((PanelId)i);
			}
		}
	}

	public bool IsPanelActive(PanelId id)
	{
		return panels[(int)id].gameObject.activeSelf;
	}

	public void ShowAvatarPanel()
	{
		BringInPanel(PanelId.AvatarPanel);
	}

	public void SetEnvironmentPanel()
	{
		BringInPanel(PanelId.EnvironmentPanel);
	}

	public void ResetEnvironmentPanel()
	{
		DismissPanel(PanelId.EnvironmentPanel);
	}

	public void SetLastFocusedButtonToPanel()
	{
		lastFocusedButtons[(int)lastPanel] = UIGamepadManager.instance.ActiveControl;
	}

	public void playClick()
	{
		if (clickSound != null)
		{
			clickSound.PlayOneShot(clickSound.clip);
		}
	}

	#endregion

	#region Environment

	public void InitEnvironmentAndTimberVariables(int envId, int seed, GameMode mode)
	{
		this.mode = mode;
		environmentId = envId;
		environmentSeed = seed == -1 ? (int)(System.DateTime.Now.Ticks % int.MaxValue) : seed;
	}

	/// <summary>
	/// Replaces the live environment when the prefab differs, builds its trees and tells the
	/// listeners; the first one after start-up goes to the scene itself.
	/// </summary>
	public void InitializeEnvironmentTimberObjects()
	{
		int id = environmentId < 0 ? 0 : environmentId;
		if (environment == null || liveEnvironmentId != id)
		{
			if (environment != null)
			{
				environment.SelfDestroy();
			}
			environment = ((GameObject)Instantiate(environmentPrefabs[id])).GetComponent<Environment>();
			liveEnvironmentId = id;
		}
		environment.initEnvironment(this, environmentSeed, mode == GameMode.SinglePlayer ? 1 : 2);

		if (envInitialized != null)
		{
			envInitialized();
		}
		if (handOnFirstEnvironment)
		{
			handOnFirstEnvironment = false;
			multiplayerScene.OnEnvironmentInitialized();
		}
	}

	/// <summary>
	/// Called after the player trees are built: reused trees are put where this player count wants
	/// them (the environment only places the trees it creates), and the menu's tree gets the
	/// profile's lumberjack; the multiplayer modes set theirs up themselves.
	/// </summary>
	public void InitializeExtraTrees()
	{
		for (int i = 0; i < environment.PlayerCount; i++)
		{
			environment.getTreeManager(i).transform.localPosition = environment.isMultiplayer ? environment.treePosition[i].localPosition : Vector3.zero;
		}
		if (mode == GameMode.SinglePlayer)
		{
			initCurrentTimber(CurrentLumber, true, PlayerId.One);
		}
	}

	public void initCurrentTimber(int lumberId, bool colliderActive, PlayerId playerId)
	{
		TreeManager tree = environment.getTreeManager((int)playerId);
		if (tree == null)
		{
			return;
		}
		GameObject prefab = lumberjackPrefabs[lumberId >= 0 && lumberId < lumberjackPrefabs.Length ? lumberId : 0];
		GameObject lumberjack = (GameObject)Instantiate(prefab);
		environment.setLumberJack(lumberjack.GetComponent<Lumberjack>(), colliderActive, (int)playerId);
	}

	public void SetGrayTimberTexture(int id)
	{
		environment.setTimberTexture(grayTimberTexture, id);
	}

	/// <summary>
	/// Replays the opponent's hits; the side that does not decide the stripe shows the energy the
	/// message carries.
	/// </summary>
	public void updateLumberJack(int id, PlayerUpdateMessage msg)
	{
		environment.updateLumberJack(id, msg);
		if (!multiplayerScene.multiManager.ImServer)
		{
			multiplayerScene.UpdateEnergyStripes(msg.energy);
		}
	}

	public int GetPlayerPoints(PlayerId playerId)
	{
		TreeManager tree = environment.getTreeManager((int)playerId);
		return tree != null ? tree.Points : 0;
	}

	public void ResetSinglePlayerVariables()
	{
		environment.setInptAllowed(PlayerId.One, false);
	}

	#endregion

	#region Network multiplayer

	public void StartNewMultiplayerGame()
	{
		for (int i = 0; i < environment.PlayerCount; i++)
		{
			environment.getTreeManager(i).Points = 0;
			environment.setTimberPlaying(i);
		}
		BringInPanel(PanelId.InGamePanel);
		UIManager.instance.blockInputHard = false;
	}

	public void handlePlayerDiedInMultiplayer()
	{
		environment.setInptAllowed(PlayerId.One, false);
		environment.setInptAllowed(PlayerId.Two, false);
	}

	#endregion

	#region Local multiplayer

	/// <summary>
	/// Starts a local round once its environment is built: both lumberjacks on their trees, the
	/// warm-up, then input on both trees.
	/// </summary>
	public void OnNextLocalMultiplayerRound()
	{
		multiplayerScene.SetUpLumberJack(CurrentLumber, PlayerId.One);
		multiplayerScene.SetUpLumberJack(CurrentLumber, PlayerId.Two);
		environment.getTreeManager(0).networkClient = this;
		environment.getTreeManager(1).networkClient = this;
		localRoundOver = false;
		BringInPanel(PanelId.LocalMultiplayerBackButtonPanel);
		StopLocalWarmup();
		localWarmup = warmupPanel.PlayNextRound(localMultiplayer.CurrentRound, OnLocalWarmup);
		StartCoroutine(localWarmup);
		BringInPanel(PanelId.WarmupPanel);
	}

	void StopLocalWarmup()
	{
		if (localWarmup != null)
		{
			StopCoroutine(localWarmup);
		}
	}

	void OnLocalWarmup(int step)
	{
		if (step == 1)
		{
			StartNewMultiplayerGame();
			environment.setInptAllowed(PlayerId.One, true);
			environment.setInptAllowed(PlayerId.Two, true);
		}
		else if (step == 2)
		{
			DismissPanel(PanelId.WarmupPanel);
		}
	}

	public void OnLocalMultiplayerEnded()
	{
		wasLocalMultiplayer = true;
		StopLocalWarmup();
		handlePlayerDiedInMultiplayer();
		ResetLocalMultiplayerValues();
		rightAlignedButtonPanel.gameObject.SetActive(true);
		multiplayerScene.PrepareScene(-1, -1, false, GameMode.SinglePlayer);
	}

	public void ResetLocalMultiplayerValues()
	{
		localWins = new int[2];
	}

	public void restartGame()
	{
		DismissPanel(PanelId.RematchPanel);
		localMultiplayer.StartMultiplayer();
	}

	/// <summary>
	/// The end panel's play button: in local play the next round, or the rematch panel once the
	/// match is over; online, the scene's ready toggle.
	/// </summary>
	public void EndPanelPlay()
	{
		if (mode != GameMode.LocalMultiplayer)
		{
			multiplayerScene.ToggleReadyEndPanel();
			return;
		}
		playClick();
		DismissPanel(PanelId.EndMultiplayerGamePanel);
		if (localWins[0] >= 3 || localWins[1] >= 3)
		{
			BringInPanel(PanelId.RematchPanel);
		}
		else
		{
			localMultiplayer.StartMultiplayer();
		}
	}

	public bool IsLocalPlayer(int playerId)
	{
		return true;
	}

	public void TreeHitted(int playerId, bool left, int strength)
	{
	}

	public void TreeCutted(int playerId)
	{
		multiplayerScene.HandleTreeCuted((PlayerId)playerId, true);
	}

	/// <summary>
	/// A death, by branch or stripe, ends the local round once: the other player wins it.
	/// </summary>
	public void LuberjackDied(int playerId, bool dieByStripe)
	{
		if (localRoundOver)
		{
			return;
		}
		localRoundOver = true;
		handlePlayerDiedInMultiplayer();

		int winner = 1 - playerId;
		localWins[winner]++;
		int[] points = { GetPlayerPoints(PlayerId.One), GetPlayerPoints(PlayerId.Two) };
		for (int i = 0; i < 2; i++)
		{
			localBest[i] = Mathf.Max(localBest[i], points[i]);
		}
		bool isGameOver = localWins[0] >= 3 || localWins[1] >= 3;
		endMuliplayerPanel.UpdateStats(localBest[0], points[0], localWins[0], localBest[1], points[1], localWins[1], winner == 0, isGameOver);
		DismissPanel(PanelId.InGamePanel);
		BringInPanel(PanelId.EndMultiplayerGamePanel);
	}

	#endregion

	#region Profile

	public int CurrentLumber
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_CurrentLumber, 0); }
	}

	public int BestPointsMulti
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_BestPointsMulti, 0); }
	}

	public void SetBestMultiScore(int score)
	{
		MyProfilePrefs.SetInt(PrefsKey_BestPointsMulti, score);
	}

	/// <summary>
	/// Win points are the player's skill: one per match won, the opponent's leaving included.
	/// </summary>
	public int WinPointsMulti
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_WinPointsMulti, 0); }
	}

	public void IncreaseMultiWins(ulong opponentId)
	{
		MyProfilePrefs.SetInt(PrefsKey_WinPointsMulti, WinPointsMulti + 1);
	}

	public int TotalMultiWins
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_TotalMultiWins, 0); }
		set { MyProfilePrefs.SetInt(PrefsKey_TotalMultiWins, value); }
	}

	public int TotalOnlinePoints
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_TotalOnlinePoints, 0); }
		set { MyProfilePrefs.SetInt(PrefsKey_TotalOnlinePoints, value); }
	}

	public int TotalOnlineRounds
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_TotalOnlineRounds, 0); }
		set { MyProfilePrefs.SetInt(PrefsKey_TotalOnlineRounds, value); }
	}

	/// <summary>
	/// Totals over every mode the profile keeps; online play is the only one kept here.
	/// </summary>
	public int TotalPointsAll
	{
		get { return TotalOnlinePoints; }
	}

	public int TotalRoundsAll
	{
		get { return TotalOnlineRounds; }
	}

	public int LastRank
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_LastRank, 0); }
		set { MyProfilePrefs.SetInt(PrefsKey_LastRank, value); }
	}

	public int LastSkill
	{
		get { return MyProfilePrefs.GetInt(PrefsKey_LastSkill, 0); }
		set { MyProfilePrefs.SetInt(PrefsKey_LastSkill, value); }
	}

	/// <summary>
	/// The skill is the win points; with report it is also sent to the skill leaderboard.
	/// </summary>
	public int UpdatePlayerSkill(bool report)
	{
		int skill = WinPointsMulti;
		if (report)
		{
			setScore(LeaderboardID.leaderboards_skill, skill);
		}
		return skill;
	}

	public void setScore(LeaderboardID leaderboard, int score)
	{
		Platform.Current.ReportScore(leaderboard, score);
	}

	/// <summary>
	/// Reports how many lumberjacks the profile has unlocked (the first always is) and unlocks the
	/// achievement once all are.
	/// </summary>
	public void CheckUnlockedTimbermansNumber()
	{
		uint unlocked = 0;
		for (int i = 0; i < lumberjackPrefabs.Length; i++)
		{
			if (i == 0 || MyProfilePrefs.GetInt(PrefsKey_LumberUnlocked + i, 0) == 1)
			{
				unlocked++;
			}
		}
		Platform.Current.ProgressAchievement(AchievementID.all_lumberjacks_unlocked, unlocked, (uint)lumberjackPrefabs.Length);
		if (unlocked == lumberjackPrefabs.Length)
		{
			Platform.Current.UnlockAchievement(AchievementID.all_lumberjacks_unlocked);
		}
	}

	#endregion
}
