/*
 * Builds and runs the two-player lumberjack scene through GameEngine.Instance, stripeManager and
 * multiManager. PrepareScene or PrepareSceneAgain initializes the stripes and the environment for
 * an environment id and seed, covers the load with the black panel, and starts the environment
 * objects after a short wait. OnEnvironmentInitialized then removes the black panel and shows the
 * panels for the current mode. During play, lumberjack calls go to the environment's tree
 * managers. At round end, OnMultiplayerRoundEnd updates saved win streaks, totals and platform
 * stats and fills the end panel. Avatar slot 0 is the local player and slot 1 the opponent.
 */
using UnityEngine;
using System.Collections;
using System;

public class MultiplayerScene : MonoBehaviour {

	public MultiplayerManager multiManager;						// scene object
	public StripeManagerMulti stripeManager;					// scene object
	public SpriteText statusMsg;								// scene object
	
	#region Gui objects on scene
	public Renderer[] avatarRenderer;            // initialized on editor (array of length 2)
	public TextMesh[] avatarNames;               // initialized on editor (array of length 2)
	public SpriteText[] avatarSkill;             // initialized on editor (array of length 2), 0 index for player 1
	public SpriteText[] avatarRank;              // initialized on editor (array of length 2), 0 index for player 1
	public Renderer player2SKill;				// 3d model SKILL text for player 2
	public Renderer player2Rank;				// 3d model RANK text for player 2
	public Texture2D avatarDefaultTex;           // initialized on editor
	public SpriteText[] avatarReadyText;		// initialized on editor (array of length 2)
	#endregion

	TreeManager[] trees;						// loaded from environment.
	
	#region prefs keys
	/// <summary>
	/// These keys read and write counters in MyProfilePrefs. Every read here defaults to 0, so
	/// changing a key string makes its stored count start again from 0.
	/// </summary>
	public const string PrefsKey_TotalMatches = "timber_totalmatcherMP";
	public const string PrefsKey_CurrentRundWinsInRow = "timber_crwirMP";
	public const string PrefsKey_BestRundWinsInRow = "timber_brwirMP";
	public const string PrefsKey_CurrentMatchWinsInRow = "timber_cmwirMP";
	public const string PrefsKey_BestMatchWinsInRow = "timber_bmwirMP";
	#endregion
	/// <summary>
	/// Read-through to stripeManager, so the value is only meaningful after
	/// stripeManager.Initialize has run.
	/// </summary>
	public float GetServerEnergy { get { return stripeManager.GetServerEnergy; } }
	
	#region opponent panel objects
	public OpponentPanel opponentPanel;					// initialized on scene and dismissed, holds all opponent object references thats should be show when needed
	
	
	public UIButton readyToggleBtn;			// btn on end of round panel, set non interactive while waiting for opponent
	#endregion
	
	
	/// <summary>
	/// Starts the stripes in SinglePlayer with no multiplayer manager. Clearing the status message
	/// also dismisses the gray panel.
	/// </summary>
	private void Awake () {
		stripeManager.Initialize(GameMode.SinglePlayer, null);
		ChangeStatusMsg(string.Empty);
	}

	/// <summary>
	/// Prepares the scene.
	/// </summary>
	/// <param name="envId">Env id.</param>
	/// <param name="seed">Seed.</param>
	/// <param name="delay">If set to <c>true</c> delay.</param>
	public void PrepareScene(int envId, int seed, bool delay = false, GameMode mode = GameMode.NetworkMultiplayer) {					// scene object

		// The stripes must be re-initialized with multiManager before the environment is rebuilt,
		// so that tree cuts reach the network manager in network mode.
		stripeManager.Initialize(mode, multiManager);
		GameEngine.Instance.InitEnvironmentAndTimberVariables(envId, seed, mode);
		// The two coroutines run side by side. With delay the black panel comes in after 0.6 s and
		// the objects load after 1 s. Without delay the panel comes in on the next frame and the
		// objects load after 0.4 s.
		StartCoroutine(OnPrepareScene(delay));
		StartCoroutine(DelayBlackPanel(delay));
	}
	
	/// <summary>
	/// Both branches dismiss every active panel before bringing in the black panel, so the black
	/// panel is not removed by that dismissal. Only the no-delay branch also clears the status
	/// message.
	/// </summary>
	IEnumerator DelayBlackPanel(bool delay)
	{
		
		if(delay)
		{
			yield return new WaitForSeconds(0.6f);
			GameEngine.Instance.DismissActivePanels();
		}
		else
		{
			yield return null;
			GameEngine.Instance.DismissActivePanels();			// Dismisss black panel for discover lobby no load screen
			ChangeStatusMsg (string.Empty);
		}
		
		GameEngine.Instance.BringInPanel(PanelId.BlackPanel);
	}
	
	/// <summary>
	/// Prepares the scene. After every round.
	/// </summary>
	/// <param name="envId">Env identifier.</param>
	/// <param name="seed">Seed.</param>
	public void PrepareSceneAgain(int envId, int seed, GameMode mode = GameMode.NetworkMultiplayer) {				// scene object
		// Dismisses the gray panel. Unlike PrepareScene, this brings the black panel in at once
		// and always uses the 0.4 s wait.
		ChangeStatusMsg(string.Empty);												// DismissPanel grey panel
		stripeManager.Initialize(mode, multiManager);
		GameEngine.Instance.InitEnvironmentAndTimberVariables(envId, seed, mode);
		GameEngine.Instance.BringInPanel(PanelId.BlackPanel);
		StartCoroutine(OnPrepareScene(false));
	}
	
	/// <summary>
	/// Single player applies the environment panel setting, while the multiplayer modes reset it,
	/// before the timber objects are created.
	/// </summary>
	IEnumerator OnPrepareScene(bool delay) {			// scene object
		
		yield return new WaitForSeconds(delay ? 1f : 0.4f);
		
		if(GameEngine.Instance.mode == GameMode.SinglePlayer) {
			GameEngine.Instance.SetEnvironmentPanel();
		}
		else {
			GameEngine.Instance.ResetEnvironmentPanel();
		}
		
		GameEngine.Instance.InitializeEnvironmentTimberObjects();
		
		
	}
	

	/// <summary>
	/// Network play resets both ready labels to "Not ready", shows the avatars and locks the ready
	/// button until OnMultiplayerRoundEnd enables it. Local play starts its next round at once.
	/// Single player always returns to the multiplayer and title panels, and shows the avatar panel
	/// first unless it is coming back from local multiplayer, in which case the flag is cleared.
	/// </summary>
	public void OnEnvironmentInitialized(){			// scene object
		GameEngine.Instance.DismissPanel(PanelId.BlackPanel);
		if(GameEngine.Instance.mode == GameMode.NetworkMultiplayer)
		{
			SetReadyText(0, false);
			SetReadyText(1, false);
			
			GameEngine.Instance.BringInPanel(PanelId.AvatarsPanel);
			SetReadyToggleButtonEnabled(false);
		}
		else if(GameEngine.Instance.mode == GameMode.LocalMultiplayer)
		{
			GameEngine.Instance.OnNextLocalMultiplayerRound();
		}
		else if(GameEngine.Instance.mode == GameMode.SinglePlayer)
		{
			if(GameEngine.Instance.wasLocalMultiplayer)
			{
				GameEngine.Instance.wasLocalMultiplayer = false;
				GameEngine.Instance.BringInPanel(PanelId.MultiplayerPanel);
				GameEngine.Instance.BringInPanel(PanelId.TitlePanel);
			}
			else
			{
				GameEngine.Instance.ShowAvatarPanel();
				GameEngine.Instance.BringInPanel(PanelId.MultiplayerPanel);
				GameEngine.Instance.BringInPanel(PanelId.TitlePanel);
			}
		}
	}
	
	public void OnEnvironmentInitializedAgain(){			// scene object
		GameEngine.Instance.DismissPanel(PanelId.BlackPanel);
	}
	
	/// <summary>
	/// Takes the lumberjack id from the lobby member. The gray variant below uses id 0 with the
	/// flag false and then applies the gray texture.
	/// </summary>
	public void SetUpLumberJack(LobbyMember member, PlayerId playerId) {	// scene object
		GameEngine.Instance.initCurrentTimber(member.lumberId, true, playerId);
	}
	
	public void SetUpGrayLumberJack(PlayerId playerId) {	// scene object
		GameEngine.Instance.initCurrentTimber(0, false, playerId);
		GameEngine.Instance.SetGrayTimberTexture((int)playerId);
	}
	
	public void UpdateLumberJack(PlayerId playerId, PlayerUpdateMessage msg) {
		GameEngine.Instance.updateLumberJack((int)playerId, msg);
	}
	
	public void SetUpLumberJack(int lumberId, PlayerId playerId) {
		GameEngine.Instance.initCurrentTimber(lumberId, true, playerId);
	}
	
	public void HideLumberjack(PlayerId playerId){
		GameEngine.Instance.environment.hideTimber((int)playerId);
	}
	
	/// <summary>
	/// These helpers do nothing when the tree manager has no lumberjack. IsLumberjackAlive reports
	/// false in that case.
	/// </summary>
	public void SetLumberjackCollider(int playerId, bool state) {
		if(GetTreeManager(playerId).lumberJack != null) {
			GetTreeManager(playerId).lumberJack.setColliderActive(state);
		}
	}

	public void LumberjackDied (int playerId) {
		if(GetTreeManager(playerId).lumberJack != null) {
			GetTreeManager(playerId).lumberJack.handleDie();
		}
	}

	public bool IsLumberjackAlive (int playerId) {
		if(GetTreeManager(playerId).lumberJack != null) {
			return GetTreeManager(playerId).lumberJack.isAlive();
		}
		return false;
	}

	public TreeManager GetTreeManager (int playerId) {
		return GameEngine.Instance.environment.getTreeManager(playerId);
	}

	public void setInputAllowed(PlayerId playerId, bool state)
	{
		GameEngine.Instance.environment.setInptAllowed(playerId, state);
	}
			
	public void UpdateEnergyStripes(float energy) {
		stripeManager.UpdateStripEnergy(energy);
	}

	/// <summary>
	/// A cut is only passed to the stripes while that player's lumberjack is alive, so inputs after
	/// death leave the energy unchanged.
	/// </summary>
	public void HandleTreeCuted(PlayerId playerId, bool imServer)
	{
		if (IsLumberjackAlive((int)playerId)) 
		{
			stripeManager.HandleTreeCut(playerId, imServer);
		}
	}
	
	/// <summary>
	/// A null or empty message hides the gray panel, and any other message shows it. The panel
	/// changes even when statusMsg is not assigned.
	/// </summary>
	public void ChangeStatusMsg(string msg) {
		
		if(string.IsNullOrEmpty(msg)) {
			GameEngine.Instance.DismissPanel(PanelId.GrayPanel);
			if(statusMsg != null) {
				statusMsg.Text = string.Empty;
			}
		}
		else {
			GameEngine.Instance.BringInPanel(PanelId.GrayPanel);
			if(statusMsg != null) {
				statusMsg.Text = msg;
			}
		}
	}

	#region Prefs for Multiplayer replays (total matches, win in a row...)

	public static int TotalMatches {
		get{ return MyProfilePrefs.GetInt (PrefsKey_TotalMatches, 0); }
	}

	public static int BestRoundsWinsInRow {
		get{ return MyProfilePrefs.GetInt (PrefsKey_BestRundWinsInRow, 0); }
	}
	
	public static int BestMatchesWinsInRow {
		get{ return MyProfilePrefs.GetInt (PrefsKey_BestMatchWinsInRow, 0); }
	}

	/// <summary>
	/// Increases win count in a match of current session.
	/// </summary>
	public void IncreaseMatchWinCountInRow() {		// scene object
		// The current streak goes up by one, and the best only changes when it is strictly
		// exceeded. For example, current 2 and best 3 become current 3 with best 3, and the next
		// win makes both 4.
		int newWinsInRow = MyProfilePrefs.GetInt (PrefsKey_CurrentMatchWinsInRow, 0) + 1;
   		MyProfilePrefs.SetInt (PrefsKey_CurrentMatchWinsInRow, newWinsInRow);
		int bestWinsInRow = MyProfilePrefs.GetInt (PrefsKey_BestMatchWinsInRow, 0);
		if (newWinsInRow > bestWinsInRow) {
			MyProfilePrefs.SetInt (PrefsKey_BestMatchWinsInRow, newWinsInRow);
		}
	}

	/// <summary>
	/// Clears the match win count in row.
	/// </summary>
	public static void ClearMatchWinCountInRow() {
		MyProfilePrefs.SetInt (PrefsKey_CurrentMatchWinsInRow, 0);
	}
	
	
	/// <summary>
	/// Increases win count in round.
	/// </summary>
	public void IncreaseRoundWinCountInRow() {			// scene object
		int newWinsInRow = MyProfilePrefs.GetInt (PrefsKey_CurrentRundWinsInRow, 0) + 1;
   		MyProfilePrefs.SetInt (PrefsKey_CurrentRundWinsInRow, newWinsInRow);
		int bestWinsInRow = MyProfilePrefs.GetInt (PrefsKey_BestRundWinsInRow, 0);
		if (newWinsInRow > bestWinsInRow) {
			MyProfilePrefs.SetInt (PrefsKey_BestRundWinsInRow, newWinsInRow);
		}
	}
	
	/// <summary>
	/// Clears the round win count in row.
	/// </summary>
	public static void ClearRoundWinCountInRow() {
		MyProfilePrefs.SetInt (PrefsKey_CurrentRundWinsInRow, 0);
	}

	#endregion
	


	/// <summary>
	/// Raises the multiplayer round end event.
	/// </summary>
	/// <param name="leftWins">If set to <c>true</c> left wins.</param>
	public void OnMultiplayerRoundEnd(bool leftWins) {			// scene object
		SetReadyToggleButtonEnabled(true);
		GameEngine.Instance.BringInPanel (PanelId.GrayPanel);
		
		// The best scores here are local copies that are raised to this round's score only for
		// display in the end panel. Saving a new best is handled separately below.
		int bestScore = multiManager.GetThisLobbyMember().bestScore;
		int score = GameEngine.Instance.GetPlayerPoints(PlayerId.One);
		int opponentBestScore = multiManager.GetOpponentLobbyMember ().bestScore;
		int opponentScore = GameEngine.Instance.GetPlayerPoints(PlayerId.Two);
		
		int wins = multiManager.GetPlayerWins( PlayerId.One );
		int opponentWins = multiManager.GetPlayerWins( PlayerId.Two );
		
		if(score > bestScore) {
			bestScore = score;
		}
		if(opponentScore > opponentBestScore) {
			opponentBestScore = opponentScore;
		}
		bool bestOfThreeOver = false;
		// The match ends when the local player has 3 wins, or the opponent has 3 and the counts
		// differ. For example, 3–1 ends the match and calls IncreaseWins, while 2–3 ends it
		// without IncreaseWins.
		if(wins >= 3 || (opponentWins >= 3 && wins != opponentWins)) {
			if(wins >= 3) {
				multiManager.IncreaseWins();
			}
			
			bestOfThreeOver = true;
			// Match-level stats follow this final round's leftWins. A win raises the match streak
			// and TotalMultiWins and posts opponents_defeated, and a loss resets the streak.
			if(leftWins) {
				
				IncreaseMatchWinCountInRow();
				
				GameEngine.Instance.TotalMultiWins = GameEngine.Instance.TotalMultiWins + 1;
				
				Platform.Current.SetStatsInt (StatisticID.opponents_defeated, GameEngine.Instance.TotalMultiWins, false);
			}
			else {
				ClearMatchWinCountInRow();
			}
			// Total matches is persisted once per finished match and posted as
			// online_matches_played.
			int matchesPlayed = MyProfilePrefs.GetInt (PrefsKey_TotalMatches, 0) + 1;
			MyProfilePrefs.SetInt (PrefsKey_TotalMatches, matchesPlayed);

			Platform.Current.SetStatsInt(StatisticID.online_matches_played, matchesPlayed, true);
       }
		
		// A round win adds the round score to TotalOnlinePoints but posts TotalPointsAll as
		// chop_count. A loss adds one to TotalOnlineRounds but posts TotalRoundsAll as death_toll,
		// and resets the round streak.
		if(leftWins) {
			IncreaseRoundWinCountInRow();
			
			GameEngine.Instance.TotalOnlinePoints = GameEngine.Instance.TotalOnlinePoints + score;
			
			Platform.Current.SetStatsInt (StatisticID.chop_count, GameEngine.Instance.TotalPointsAll, true);
      	}
		else {
			GameEngine.Instance.TotalOnlineRounds = GameEngine.Instance.TotalOnlineRounds + 1;
			Platform.Current.SetStatsInt (StatisticID.death_toll, GameEngine.Instance.TotalRoundsAll, true);
			ClearRoundWinCountInRow();
		}
		
		// Only a score strictly above the stored multiplayer best is saved and sent on to
		// multiManager.
		if(score > GameEngine.Instance.BestPointsMulti) {
			GameEngine.Instance.SetBestMultiScore(score);
			multiManager.UpdateBestScore();
		}

		multiManager.UpdateRankAndSkill();
		GameEngine.Instance.setScore(LeaderboardID.leaderboards_multitopscore, score);
		GameEngine.Instance.endMuliplayerPanel.UpdateStats( bestScore, score, wins, opponentBestScore, opponentScore, opponentWins, leftWins, bestOfThreeOver );
		
		// EndOfMatch runs only after a finished best of three, while GameEnded runs after every
		// round.
		if(bestOfThreeOver) {
			multiManager.EndOfMatch();				// sends opponent cache clear rpc
		}
		
		multiManager.GameEnded();					// real time submit of online match count and online match win count stats
		GameEngine.Instance.DismissPanel (PanelId.InGamePanel);
		GameEngine.Instance.BringInPanel(PanelId.EndMultiplayerGamePanel);
	}


	#region PlayerAndOpponent info methods

	/// <summary>
	/// Point filtering is set on the fetched texture before it is shown. A null texture falls back
	/// to avatarDefaultTex.
	/// </summary>
	public void RefreshPlayerAvatar(int playerId) {			// scene object
		Texture2D tex = multiManager.GetPlayerAvatar(playerId);
		if(tex != null) {
			tex.filterMode = FilterMode.Point;
			avatarRenderer[playerId].material.mainTexture = tex;
		}
		else {
			avatarRenderer[playerId].material.mainTexture = avatarDefaultTex;
		}
	}

	public Texture GetPlayerTwoAvatarTexture() {			// used in sharing for match after winning best of three
		return avatarRenderer[1].material.mainTexture;
	}
	
	public void HidePlayerAvatar(int playerId) {			// scene object
		avatarRenderer[playerId].material.mainTexture = avatarDefaultTex;
	}


	public void RefreshPlayerRank(int playerId) {			// scene object
		int rank = multiManager.GetPlayerRank(playerId);
		// A rank of 0 or below is shown as "---". The labels are then re-laid out because the text
		// width changed.
		avatarRank[playerId].Text = (rank>0?rank.ToString():"---");
		UpdateSkillTextPosition(playerId);
	}
	
	public void RefreshPlayerSkill(int playerId) {			// scene object
		int skill = multiManager.GetPlayerSkill(playerId);
		avatarSkill[playerId].Text = (skill>0?skill.ToString():"---");
		UpdateSkillTextPosition(playerId);
	}
	
	/// <summary>
	/// For player 1 the labels are laid out right to left from the rank value's x. Each next item
	/// goes at the current x minus the previous item's renderer width minus 0.4, with an extra 0.2
	/// before the skill value.
	/// </summary>
	void UpdateSkillTextPosition(int playerId) {
		
		if(playerId == 0) {
			Bounds rankBounds = avatarRank[0].renderer.bounds;
			Transform skillTransform = avatarSkill[0].transform.parent;
			Vector3 skillTransformLocalPos = skillTransform.localPosition;
			// The skill group sits at the rank width plus 0.66. For example, a rank width of 0.5
			// gives x = 1.16.
			skillTransformLocalPos.x = -0.14f + rankBounds.size.x + 0.8f;
			skillTransform.localPosition = skillTransformLocalPos;
		}
		else {
			// Example: rank value at x 5 with width 0.3 puts the RANK label at 4.3. A label width
			// of 0.6 puts the skill value at 3.1. A value width of 0.4 then puts the SKILL label
			// at 2.3.
			float xPosition = avatarRank[1].transform.localPosition.x;
			
			Bounds prevBounds = avatarRank[1].renderer.bounds;
			xPosition -= prevBounds.size.x;
			xPosition -= 0.4f;
			
			Vector3 localPosition = player2Rank.transform.localPosition;
			localPosition.x = xPosition;
			player2Rank.transform.localPosition = localPosition;
			
			prevBounds = player2Rank.renderer.bounds;
			xPosition -= prevBounds.size.x;
			xPosition -= 0.4f;
			xPosition -= 0.2f;
			
			localPosition = avatarSkill[1].transform.localPosition;
			localPosition.x = xPosition;
			avatarSkill[1].transform.localPosition = localPosition;
			
			prevBounds = avatarSkill[1].renderer.bounds;
			xPosition -= prevBounds.size.x;
			xPosition -= 0.4f;
			
			localPosition = player2SKill.transform.localPosition;
			localPosition.x = xPosition;
			player2SKill.transform.localPosition = localPosition;
		}
	}
	
	public void RefreshPlayerName(int playerId) {			// scene object
		string name = multiManager.GetPlayerName( playerId );
		
		// Names longer than 16 characters keep their first 16 and get "...".
		if(name.Length > 16) {
			name = name.Substring(0, 16);
			name = string.Format("{0}...",name);
		}
		avatarNames[playerId].text = name;
	}
	
	public void HidePlayerName(int playerId) {			// scene object
		avatarNames[playerId].text = "Empty";
	}
	
	public void HideSkill(int playerId) {				// scene object
		avatarSkill[playerId].Text = "---";
		UpdateSkillTextPosition(playerId);
	}
	
	public void HideRank(int playerId) {				// scene object
		avatarRank[playerId].Text = "---";
		UpdateSkillTextPosition(playerId);
	}
	
	public void HidePlayersReadyText() {				// scene object
		avatarReadyText[0].gameObject.SetActive(false);
		avatarReadyText[1].gameObject.SetActive(false);
	}

	public void ShowPlayersReadyText() {				// scene object
		avatarReadyText[0].gameObject.SetActive(true);
		avatarReadyText[1].gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Label colors come from GameEngine's done and undone colors. For slot 0 the button is always
	/// shown as disabled, but it is only made non-interactive when the player is ready; when not
	/// ready, controlIsEnabled keeps its previous value.
	/// </summary>
	public void SetReadyText(int playerId, bool isReady) {			// scene object
		if(isReady) {
			avatarReadyText[playerId].color = GameEngine.Instance.doneConditionColor;
			avatarReadyText[playerId].Text = "Ready";
		}
		else {
			avatarReadyText[playerId].color = GameEngine.Instance.undoneConditionColor;
			avatarReadyText[playerId].Text = "Not ready";
		}
		
		if(playerId == 0) {
			readyToggleBtn.SetControlState(UIButton.CONTROL_STATE.DISABLED);
			
			if(isReady) {
				SetReadyToggleButtonEnabled(false);
			}
		}
	}
	
	/// <summary>
	/// The visual state and controlIsEnabled are set together, so the button looks and behaves the
	/// same way.
	/// </summary>
	public void SetReadyToggleButtonEnabled(bool state) {
		if(state) {
			readyToggleBtn.SetControlState(UIButton.CONTROL_STATE.NORMAL);
		}
		else {
			readyToggleBtn.SetControlState(UIButton.CONTROL_STATE.DISABLED);
		}
		readyToggleBtn.controlIsEnabled = state;
	}
	
	/// <summary>
	/// The warmup coroutine receives the current round and reports its progress through
	/// OnWarmupFinished.
	/// </summary>
	public void PlayNextRound() {			// scene object
		
		StartCoroutine(GameEngine.Instance.warmupPanel.PlayNextRound(
			multiManager.CurrentRound,
			OnWarmupFinished));
		
		GameEngine.Instance.BringInPanel(PanelId.WarmupPanel);
	}
	
	/// <summary>
	/// Step 1 starts the networked game and step 2 removes the warmup panel. Step 0 and any other
	/// value do nothing.
	/// </summary>
	void OnWarmupFinished(int step) {
		switch(step) {
		case 0:
			break;
			
		case 1:
			multiManager.StartGame();
			break;
			
		case 2:
			GameEngine.Instance.DismissPanel(PanelId.WarmupPanel);
			break;
		}
	}
	
	#endregion

	#region Object Methods
	
	public void ShowMessagePanel(string msg) {			// scene object
		ChangeStatusMsg(msg);
		GameEngine.Instance.BringInPanel(PanelId.MessagePanel);
	}
	
	/// <summary>
	/// In the lobby-creating and searching states the manager is reset. In Connecting the ready
	/// state is cleared and the failure is reported. In any other ClientState the message panel
	/// stays up.
	/// </summary>
	public void MessagePanelOK() {				// scene object
		multiManager.ClearErrorVisble();
		GameEngine.Instance.playClick();
		switch(multiManager.ClientState) {
			case ClientState.CreatingLobby:
			case ClientState.EnteringLobby:
			case ClientState.SearchingLobby:
			case ClientState.CreatingPrivateLobby:
				GameEngine.Instance.DismissPanel (PanelId.MessagePanel);
				multiManager.Reset();
				ChangeStatusMsg (string.Empty);
			break;
			
			case ClientState.Connecting:
				GameEngine.Instance.DismissPanel(PanelId.MessagePanel);
				ChangeStatusMsg (string.Empty);
				SetReadyText (0, false);
				SetReadyToggleButtonEnabled(true);
			
				multiManager.ConnectionFailed();
			
			break;
		}
	}
	
	/// <summary>
	/// Hard-blocks UI input before starting the matchmaking request, so repeated taps cannot start
	/// a second request.
	/// </summary>
	public void QuickPlay () {				// scene, any other call
		UIManager.instance.blockInputHard = true;
		multiManager.SearchGameNow();
		GameEngine.Instance.playClick();
	}

	public void InviteFriend () {
		UIManager.instance.blockInputHard = true;
		multiManager.CreatePrivateLobby();
		GameEngine.Instance.playClick();
	}

	public void CreateLobby () {
		UIManager.instance.blockInputHard = true;
		multiManager.CreateLobby();
		GameEngine.Instance.playClick();
	}
	
	public void BackFromMultiplayer() {
		// Only tree manager 0 has its input turned off before the manager is reset and the menu
		// returns.
		GameEngine.Instance.environment.getTreeManager(0).InputAllowed=false;
		multiManager.Reset();
		GameEngine.Instance.rightAlignedButtonPanel.gameObject.SetActive(true);
		GameEngine.Instance.DismissPanel(PanelId.MultiplayerPanel);
		GameEngine.Instance.BringInPanel(PanelId.MenuPanel);
		GameEngine.Instance.playClick();
	}
	
	public void ToggleReady() {				// lobby panel button
		// The ready label is set from IsReady as read back after the change, so it shows the
		// manager's state rather than the value that was requested.
		multiManager.ReadyState(!multiManager.IsReady);
		
		SetReadyText(0, multiManager.IsReady);
		
		GameEngine.Instance.playClick();
		
		UIGamepadManager.instance.HoverFocusTo( GameEngine.Instance.lobbyPanel.buttonToHover, true );
	}
	
	public void ToggleReadyEndPanel() {					// RematchPanel button presented after first round of best of three match; game submitted
		// In round 0 this button opens the rematch panel instead of toggling ready.
		if(multiManager.CurrentRound == 0) {
			GameEngine.Instance.playClick();
			GameEngine.Instance.DismissPanel( PanelId.EndMultiplayerGamePanel );
			GameEngine.Instance.BringInPanel(PanelId.RematchPanel);
		}
		else {
			multiManager.ReadyState(!multiManager.IsReady);
			
			SetReadyText(0, multiManager.IsReady);
			
			GameEngine.Instance.playClick();
			
			GameEngine.Instance.DismissPanel( PanelId.EndMultiplayerGamePanel );
		
			multiManager.ToggleReady();
		}
		
	}
	
	public void LeaveLobby() {
		multiManager.LeaveLobby();
		GameEngine.Instance.playClick();
	}
	
	/// <summary>
	/// Network mode always sets ready to true, rather than toggling it. Other modes restart the
	/// local multiplayer game and the engine.
	/// </summary>
	public void RematchYes() {
		if(GameEngine.Instance.mode == GameMode.NetworkMultiplayer)
		{
			GameEngine.Instance.DismissPanel(PanelId.RematchPanel);
			multiManager.ReadyState(true);

			SetReadyText(0, multiManager.IsReady);
			
			GameEngine.Instance.playClick();
			
			GameEngine.Instance.DismissPanel(PanelId.EndMultiplayerGamePanel);
			
			multiManager.ToggleReady();	
		}
		else
		{
			GameEngine.Instance.localMultiplayer.RestartGame();
			GameEngine.Instance.restartGame();
		}
	}
	
	/// <summary>
	/// Both branches restore the end panel over the rematch panel, and only network mode plays the
	/// click sound.
	/// </summary>
	public void RematchNo() {
		if(GameEngine.Instance.mode == GameMode.NetworkMultiplayer)
		{
			GameEngine.Instance.playClick();
			GameEngine.Instance.BringInPanel( PanelId.EndMultiplayerGamePanel );
			GameEngine.Instance.DismissPanel(PanelId.RematchPanel);
		}
		else
		{
			GameEngine.Instance.BringInPanel( PanelId.EndMultiplayerGamePanel );
			GameEngine.Instance.DismissPanel(PanelId.RematchPanel);
		}
	}
	
	#endregion
}
