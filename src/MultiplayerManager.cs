/*
 * Runs a two-player match over a Steam lobby. It creates, searches for or joins a lobby, publishes
 * each player's profile values as lobby member data, and reads them back into a dictionary of
 * LobbyMember entries. Steam callbacks for lobby enter, data update, chat update and match list
 * move the clientState property through its stages, and each assignment also arms or disarms a
 * timeout watchdog. Once both players are ready, the lobby owner acts as server and starts a
 * Connect handshake over Steam P2P. Ping, StartGame, PlayerUpdate and Ready packets are then
 * polled from Update. Each death tallies a win and republishes the next environment id and seed as
 * lobby data, so both sides rebuild the same scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Steamworks;

/// <summary>
/// Acts as INetworkClient for both tree managers, which are handed this instance before a match. It
/// also acts as INetworkReceiver, since Start registers it with steamNetwork to receive the Steam
/// lobby and P2P callbacks below.
/// </summary>
public class MultiplayerManager : MonoBehaviour, INetworkClient, INetworkReceiver
{
	// single multiplayer scene for both modes
	public MultiplayerScene multiplayerScene;
	
	/// <summary>
	/// Fetched from the current platform in Start. Every lobby and session call goes through it, so
	/// Start must run before the other methods.
	/// </summary>
	private SteamNetwork steamNetwork;
	
	/// <summary>
	/// Absolute deadline in Time.unscaledTime seconds. Any negative value means the watchdog is
	/// off, and unscaled time keeps the deadline running even if the time scale is changed.
	/// </summary>
	private float nextTimeOut = -1;
	
	public void DisableWatchDog()
	{
		nextTimeOut = -1;
	}

	/// <summary>
	/// Deadline is now plus timeout. For example, called at 100 s with 60 it fires after 160 s,
	/// while a negative timeout switches the watchdog off instead.
	/// </summary>
	public void EnableWatchDog(float timeout)
	{
		if (timeout >= 0)
		{
			nextTimeOut = Time.unscaledTime + timeout;
		}
		else
		{
			nextTimeOut = -1;
		}
	}

	/// <summary>
	/// Nothing here disarms the watchdog once it fires. Update therefore keeps taking its early
	/// return each frame until a later clientState change or DisableWatchDog moves the deadline,
	/// and isErrorVisible keeps the repeated timeout calls from reopening the error panel.
	/// </summary>
	private bool CheckWatchDog()
	{
		if (nextTimeOut < 0)
			return false;
		if (Time.unscaledTime > nextTimeOut)
			return true;
		return false;
	}
	
	ClientState _clientState;
	/// <summary>
	/// Private setter with side effects: most states re-arm a fresh 60 s watchdog and set the
	/// status line. Public code can only read the state through ClientState.
	/// </summary>
	ClientState clientState
	{
		get
		{
			return _clientState;
		}
		set
		{
			_clientState = value;
			switch (_clientState)
			{
			case ClientState.SearchingLobby:
				EnableWatchDog(60f);
				multiplayerScene.ChangeStatusMsg("Searching for opponent...");
				break;
			case ClientState.WaitingForOponent:
				// No deadline here, so a lone lobby owner can wait for an opponent without limit.
				DisableWatchDog();
				multiplayerScene.ChangeStatusMsg("Waiting for opponent...");
				break;
			case ClientState.WaitingForReady:
				EnableWatchDog(60f);
				multiplayerScene.ChangeStatusMsg("Waiting for ready...");
				break;
			case ClientState.Connecting:
				EnableWatchDog(60f);
				multiplayerScene.ChangeStatusMsg("Connecting...");
				break;
			case ClientState.Connected:
				EnableWatchDog(60f);
				multiplayerScene.ChangeStatusMsg("Starting game...");
				break;
			case ClientState.CreatingLobby:
			case ClientState.CreatingPrivateLobby:
				EnableWatchDog(60f);
				multiplayerScene.ChangeStatusMsg("Creating lobby...");
				break;
			case ClientState.RestartingConnection:
			case ClientState.RestartingScene:
				EnableWatchDog(60f);
				multiplayerScene.ChangeStatusMsg(" ");
				break;
			case ClientState.WarmUp:
			case ClientState.Playing:
				multiplayerScene.ChangeStatusMsg(string.Empty);
				DisableWatchDog();
				break;
			// Any other state, for example EnteringLobby, WaitingForLoadScene, Died or
			// Presentation, disarms the watchdog and leaves the status text as it was.
			default:
				DisableWatchDog();
				break;
			}
		}
	}
	// state of multiplayer
	public ClientState ClientState
	{
		get {return _clientState;}
	}

	private uint m_LobbyCount = 0;
	
	/// <summary>
	/// Local ready flag. Outside the Died state it is published as the "isReady" member data; in
	/// Died it is sent as a Ready packet instead (see ReadyState).
	/// </summary>
	bool isReady = false;
	public bool IsReady
	{
		get { return isReady; }
	}
	
	bool isPrivateLobby = false;

    /// <summary>
    /// Built with new LobbyMember(...) from the lobby entries when a connection starts.
    /// otherPlayer.steamID is the target of the overloads of SendP2PPacket that take no id, so
    /// those need otherPlayer set first.
    /// </summary>
    protected LobbyMember otherPlayer;
    protected LobbyMember thisPlayer;
    /// <summary>
    /// True on the lobby owner. It decides which side sends Connect, StartGame and Ping.
    /// </summary>
    protected bool imServer;

	public bool ImServer
	{
		get { return imServer; }
	}
	
	/// <summary>
	/// Rounds started since the last ResetWins. A value above zero makes PlayersReadyInLobby reload
	/// the scene instead of doing a first connect.
	/// </summary>
	int currentRound = 0;
	int pl1Wins = 0;
	int pl2Wins = 0;
	/// <summary>
	/// Mirror the lobby's "Seed" and "EnvId" data so both peers build the same environment.
	/// </summary>
	int currSeed = 0;
	int currEnvId = 0;
	/// <summary>
	/// Set by EndOfMatch so the next ready-up reloads the scene even though currentRound was reset
	/// to zero.
	/// </summary>
	bool needRestart = false;
	
	public int CurrentRound
	{
		get {return currentRound;}
	}

	/// <summary>
	/// PlayerId.One is always the local player; any other id returns the opponent's count.
	/// </summary>
	public int GetPlayerWins(PlayerId playerId)
	{
		if (playerId == PlayerId.One)
		{
			return pl1Wins;
		}
		
		return pl2Wins;
	}

	/// <summary>
	/// Keyed by 64-bit Steam id and rebuilt from scratch on every RefreshLobbyMembers call.
	/// </summary>
	Dictionary<System.UInt64, LobbyMember> lobbyMembers = new Dictionary<System.UInt64, LobbyMember>();
	/// <summary>
	/// Peer with an open P2P session. An id of 0 or Nil means none, and every close is guarded by
	/// that check.
	/// </summary>
	CSteamID steamIDRemote = new CSteamID(0);

    private void Start () 
    {
		// Registers for Steam callbacks before anything else can reach steamNetwork.
		steamNetwork = (Platform.Current as SteamPlatform).Network;
		steamNetwork.SetReceiver(this);

		// A non-zero id means the game was launched to accept a lobby invite. The main menu is
		// then suppressed and the join is deferred by WasInvited.
		ulong invitedLobbyId = WasInvitedToLobby();

        if (invitedLobbyId > 0)
        {
			GameEngine.Instance.StopShowMainMenu();
            StartCoroutine(WasInvited(invitedLobbyId));
        }

		multiplayerScene.setInputAllowed(PlayerId.One, false);
		// Scene loads finish by raising envInitialized. EnvironmentInitialized then carries the
		// lobby flow forward according to the current state.
		GameEngine.Instance.envInitialized += this.EnvironmentInitialized;
	}
	
	/// <summary>
	/// Dispatches on the state set before the scene load. WaitingForLoadScene is the first load
	/// after entering a lobby, LeavingLobby returns to single player via Reset, and RestartingScene
	/// rebuilds the peer data and repeats the handshake for another round.
	/// </summary>
	private void EnvironmentInitialized()
	{
		if (clientState == ClientState.WaitingForLoadScene)
		{
			// A joiner may find the owner already inside, so it waits for the owner's member data.
			// The owner instead waits in the lobby panel for MemberEntered.
			if (!steamNetwork.IamLobbyOwner)
			{
				multiplayerScene.SetUpLumberJack(GameEngine.Instance.CurrentLumber, PlayerId.One);
				// if not alone
				if (steamNetwork.GetNumLobbyMembers() > 1)
				{
					StartCoroutine("WaitForOpponentData");
				}
			}
			else
			{
				multiplayerScene.SetUpLumberJack(GameEngine.Instance.CurrentLumber, PlayerId.One);
				clientState = ClientState.WaitingForOponent;
				GameEngine.Instance.BringInPanel(PanelId.LobbyPanel, null);
			}
			
			multiplayerScene.OnEnvironmentInitialized();
			// Only the owner's OnLobbyEnter sets isPrivateLobby. The friend invite therefore opens
			// once the owner's scene is ready.
			if (isPrivateLobby)
			{
				InviteFriend();
			}
		} else if (clientState == ClientState.LeavingLobby) {
			Reset();
			multiplayerScene.OnEnvironmentInitialized();
		} else if (clientState == ClientState.RestartingScene) {
			// Lumberjack setup
			RefreshLobbyMembers();
			// Expects an opponent entry after the refresh; with none, GetOpponentLobbyMember
			// returns null here.
			multiplayerScene.SetUpLumberJack(GameEngine.Instance.CurrentLumber, PlayerId.One);
			multiplayerScene.SetUpLumberJack(GetOpponentLobbyMember().lumberId, PlayerId.Two);
			imServer = steamNetwork.IamLobbyOwner;
			otherPlayer = new LobbyMember(GetOpponentLobbyMember());
			steamIDRemote = otherPlayer.steamID;
			thisPlayer = new LobbyMember(GetThisLobbyMember());
			diedSend = false;
			// Both tree managers report hits, cuts and deaths back to this instance.
			multiplayerScene.GetTreeManager(0).networkClient = this;
			multiplayerScene.GetTreeManager(1).networkClient = this;
			lastNetworkMessageTime = Time.unscaledTime;
			// RestartingConnection is one of the states in which Update polls packets, so the
			// Connect reply is picked up.
			clientState = ClientState.RestartingConnection;
            // Handshake: the owner sends Connect. The joiner answers Connect in WaitForP2PPacket,
            // and the owner then replies StartGame and starts the round, so both peers enter
            // StartNewRound.
            if (imServer) {
                SendP2PPacket(new BaseServerMessage(TimbermanNetworkMessage.Connect));
            }
			multiplayerScene.OnEnvironmentInitializedAgain();
		}
	}
	
	IEnumerator WasInvited(ulong _lobbyId)
	{
		// The join happens one frame later, after Start has returned.
		yield return null;
		CSteamID lobby = new CSteamID(_lobbyId);
		if (Platform.Current.AllowDebug)
		{
			Debug.Log("WasInvited to lobby: " + lobby.m_SteamID);
		}
		JoinLobby(lobby);
	}
	
	/// <summary>
	/// Returns the number after "+connect_lobby"; for example, arguments "+connect_lobby 12345"
	/// give 12345. A missing or non-numeric next argument throws, and the catch turns that into 0,
	/// which Start treats as no invite.
	/// </summary>
	ulong WasInvitedToLobby()
	{
		try
		{
			string[] arguments = System.Environment.GetCommandLineArgs();
			for (int i = 0; i < arguments.Length; i++)
			{
				if (arguments[i] == "+connect_lobby")
				{
					return System.Convert.ToUInt64(arguments[i + 1]);
				}
			}
			return 0;
		}
		catch
		{
			return 0;
		}
	}
	
	/// <summary>
	/// Returns true only when every member has all seven keys readable (Name, lumberId, isReady,
	/// Best, Wins, Skill, Rank). At the first failure the partly filled member is stored and the
	/// method returns at once, so members with a later index are left out. WaitForOpponentData
	/// polls this until it succeeds.
	/// </summary>
	private bool RefreshLobbyMembers()
	{
		// With no lobby the dictionary is left empty and false is returned.
		lobbyMembers = new Dictionary<ulong, LobbyMember>();
		if (!steamNetwork.IsLobbyExist)
		{
			return false;
		}
		for (int i = 0; i < steamNetwork.GetNumLobbyMembers(); i++)
		{
			LobbyMember lobbyMember = new LobbyMember();
			CSteamID steamId = SteamMatchmaking.GetLobbyMemberByIndex(steamNetwork.Lobby, i);
			lobbyMember.steamID = steamId;

			// load name
			lobbyMember.name = steamNetwork.GetLobbyMemberData(steamId, "Name");
			if (string.IsNullOrEmpty(lobbyMember.name))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Member name is empty!");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				
				return false;
			}
			
			// load lumberId
			if (!int.TryParse(steamNetwork.GetLobbyMemberData(steamId, "lumberId"), out lobbyMember.lumberId))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Member lumber id is invalid!");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				return false;
			}

			// load isReady flag
			if (!bool.TryParse(steamNetwork.GetLobbyMemberData(steamId, "isReady"), out lobbyMember.isReady))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Member isReady flag is invalid!");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				return false;
			}

			// load best score
			if (!int.TryParse(steamNetwork.GetLobbyMemberData(steamId, "Best"), out lobbyMember.bestScore))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Member Best flag is invalid!");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				return false;
			}
			
			// load wins score
			if (!int.TryParse(steamNetwork.GetLobbyMemberData(steamId, "Wins"), out lobbyMember.winsScore))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Member Wins flag is invalid!");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				return false;
			}

			// load skill
			if (!int.TryParse(steamNetwork.GetLobbyMemberData(steamId, "Skill"), out lobbyMember.skill))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Skill flag is invalid");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				return false;
			}

			// load rank
			if (!int.TryParse(steamNetwork.GetLobbyMemberData(steamId, "Rank"), out lobbyMember.rank))
			{
				if(Platform.Current.AllowDebug)
				{
					Debug.LogWarning("Rank flag is invalid");
				}
				lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
				return false;
			}

			if (Platform.Current.AllowDebug)
			{
				Debug.Log("Refresh members... id: " + i + ", name: " + lobbyMember.name + ", lumberId: " + lobbyMember.lumberId + ", isReady: " + lobbyMember.isReady);
			}
			
			lobbyMembers.Add(steamId.m_SteamID, lobbyMember);
		}
		
		// imServer only changes when an opponent is present, so a lone member keeps its earlier
		// value.
		if (steamNetwork.GetNumLobbyMembers() > 1)
		{
			imServer = steamNetwork.IamLobbyOwner;
		}
		
		return true;
	}

	public LobbyMember GetLobbyMember(ulong steamId)
	{
		if (lobbyMembers.ContainsKey(steamId))
		{
			return lobbyMembers[steamId];
		}
		return null;
	}
	
	/// <summary>
	/// Linear scan for the local Steam id. Returns null until a refresh has stored that entry.
	/// </summary>
	public LobbyMember GetThisLobbyMember()
	{
		ulong ownSteamID = SteamUser.GetSteamID().m_SteamID;
		foreach (var pair in lobbyMembers)
		{
			if (pair.Key == ownSteamID)
			{
				return pair.Value;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first entry that is not the local id, which in a two-player lobby is the
	/// opponent. Returns null when alone.
	/// </summary>
	public LobbyMember GetOpponentLobbyMember()
	{
		ulong ownSteamID = SteamUser.GetSteamID().m_SteamID;
		foreach (var pair in lobbyMembers)
		{
			if (pair.Key != ownSteamID)
			{
				return pair.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Hits buffered since the last PlayerUpdate send. OnTreeHitted fills them, and each send
	/// empties them.
	/// </summary>
	List<byte> directions = new List<byte>();
	List<byte> strengths = new List<byte>();
	/// <summary>
	/// Reset after each death message is sent. LuberjackDied overwrites it with the player who
	/// died.
	/// </summary>
	byte diedPlayerId = 2;
	/// <summary>
	/// Shared throttle for PlayerUpdate sends and pings, so both together stay within one send per
	/// 1/60 s.
	/// </summary>
	float lastPlayerUpdate = 0;
	/// <summary>
	/// Time the last packet arrived; Update compares it against a 30 s silence limit.
	/// </summary>
	float lastMessageReceiveTime = 0;

	private void Update ()
	{
		// An expired watchdog skips all other work for the frame.
		if (CheckWatchDog())
		{
			OnNetworkTimeOut();
			return;
		}
		
		// Packet polling and the silence check run only in the states that have a live P2P link.
		if (clientState == ClientState.Playing
				|| clientState == ClientState.Connecting
				|| clientState == ClientState.Connected
				|| clientState == ClientState.Died
				|| clientState == ClientState.RestartingConnection)
		{
			WaitForP2PPacket();
			SendPing();
			// Example: the last packet at 100 s triggers a timeout on the first frame after 130 s.
			if (lastMessageReceiveTime + 30f < Time.unscaledTime)
			{
				OnNetworkTimeOut();
				// Zero keeps the condition true on later frames. Repeated calls are absorbed by
				// the isErrorVisible check in OnNetworkTimeOut.
				lastMessageReceiveTime = 0;
			}
		} else {
			// Outside live states the timer is kept current, so the 30 s window starts fresh on
			// entering one.
			lastMessageReceiveTime = Time.unscaledTime;
		}

		if (clientState == ClientState.Playing)
		{
			// 0.016666668 s is 1/60 s, so at most about 60 update packets go out per second.
			if (Time.unscaledTime - lastPlayerUpdate > 0.016666668f)
			{
				lastPlayerUpdate = Time.unscaledTime;
				PlayerUpdateMessage message = new PlayerUpdateMessage(directions.ToArray(), strengths.ToArray(), multiplayerScene.GetServerEnergy);
				directions.Clear();
				strengths.Clear();
				SendP2PPacket(message);
			}
		}
		if (clientState == ClientState.Died)
		{
			// Sends a single final update carrying diedPlayerId. diedSend then blocks repeats, and
			// a death received from the peer sets it too.
			if (!diedSend && Time.unscaledTime - lastPlayerUpdate > 0.016666668f)
			{
				lastPlayerUpdate = Time.unscaledTime;
				PlayerUpdateMessage message = new PlayerUpdateMessage(directions.ToArray(), strengths.ToArray(), multiplayerScene.GetServerEnergy, diedPlayerId);
				directions.Clear();
				strengths.Clear();
				SendP2PPacket(message);
				diedPlayerId = 2;
				// The remainder keeps the tick count inside int range, from 0 to int.MaxValue - 1.
				currSeed = (int)( System.DateTime.Now.Ticks % int.MaxValue );
				// An id below the prefab count.
				currEnvId = Random.Range(0, GameEngine.Instance.environmentPrefabs.Length);

				// Publishes the next round's environment. OnLobbyDataUpdate copies the lobby's
				// values back into currEnvId and currSeed on both peers.
				steamNetwork.SetLobbyData("EnvId", currEnvId.ToString());
				steamNetwork.SetLobbyData("Seed", currSeed.ToString());
				diedSend = true;
			}
			// The peer's Ready packet sets its entry directly in WaitForP2PPacket. The check is
			// therefore repeated every frame while in Died.
			if (IsReady && GetOpponentLobbyMember().isReady)
			{
				PlayersReadyInLobby();
			}
		}
	}

	bool isErrorVisible = false;
	public void ClearErrorVisble()
	{
		isErrorVisible = false;
	}
	
	/// <summary>
	/// Shows the error once, until ClearErrorVisble is called, and drops the P2P session so it can
	/// be reopened later.
	/// </summary>
	void OnNetworkTimeOut()
	{
		if (isErrorVisible)
		{
			return;
		}
		isErrorVisible = true;
		Debug.LogWarning("The connection closed unexpectedly.");
		GameEngine.Instance.DismissPanel(PanelId.EndMultiplayerGamePanel, null);
		GameEngine.Instance.DismissPanel(PanelId.LobbyPanel, null);
		if (steamIDRemote.m_SteamID > 0)
		{
			steamNetwork.CloseP2PSessionWithUser(steamIDRemote);
			steamIDRemote = CSteamID.Nil;
		}
		ShowErrorMessage("The connection closed unexpectedly.");
	}
	
	float nextPingTime = 0;
	float startGameTime = 0;
	bool joinLobbyNow = false;
	/// <summary>
	/// Only the server pings, at most once a second. The joiner echoes each ping, so both sides
	/// keep receiving packets and the 30 s silence limit is not reached when no updates are being
	/// sent.
	/// </summary>
	protected void SendPing()
	{
		if (imServer && Time.unscaledTime > nextPingTime)
		{
			if (Time.unscaledTime - lastPlayerUpdate > 0.016666668f)
			{
				SendP2PPacketUnreliable(new BaseServerMessage(TimbermanNetworkMessage.Ping));
				lastPlayerUpdate = Time.unscaledTime;
				// Example: a ping at 50 s allows the next one after 51 s.
				nextPingTime = Time.unscaledTime + 1f;
			}
		}
	}

	protected float lastNetworkMessageTime = 0f;
	/// <summary>
	/// True once this round's death has been sent or received. Cleared when a new round's peers are
	/// set up and again by LuberjackDied.
	/// </summary>
	bool diedSend = false;
	
	/// <summary>
	/// Drains every waiting packet in the same frame. Byte 0 of each packet is the message id.
	/// </summary>
	private void WaitForP2PPacket()
	{
		uint msgSize;
		while (SteamNetworking.IsP2PPacketAvailable(out msgSize))
		{
			byte[] packet = new byte[msgSize];
			uint bytesRead;
			CSteamID remoteSteamID;
			bool hasReadSuccess = SteamNetworking.ReadP2PPacket(packet, msgSize, out bytesRead, out remoteSteamID);
			// Zero-length packets have no id byte and are skipped.
			if (msgSize < 1)
			{
				Debug.LogWarning("Wrong packet size");
				continue;
			}
			TimbermanNetworkMessage msgId = (TimbermanNetworkMessage)packet[0];
			lastMessageReceiveTime = Time.unscaledTime;
			
			if (msgId != TimbermanNetworkMessage.Ping 
			    && msgId != TimbermanNetworkMessage.PlayerUpdate)
			{
				Debug.Log(string.Format("Network message {0}", msgId));
			}
			
			switch(msgId)
			{
			// Both peers enter Connected here. Only the server goes on to StartGame and its own
			// round start; the joiner echoes Connect.
			case TimbermanNetworkMessage.Connect:
				multiplayerScene.HidePlayersReadyText();
				clientState = ClientState.Connected;
				if (imServer)
				{
					SendP2PPacket(new BaseServerMessage(TimbermanNetworkMessage.StartGame));
					StartNewRound();
				} else {
					SendP2PPacket(new BaseServerMessage(TimbermanNetworkMessage.Connect));
				}
				break;
			case TimbermanNetworkMessage.Ping:
				if (!imServer)
				{
					SendP2PPacketUnreliable(new BaseServerMessage(TimbermanNetworkMessage.Ping));
				}
				break;
			case TimbermanNetworkMessage.StartGame:
				if (!imServer)
				{
					StartNewRound();
				}
				break;
			// Applies the peer's update to player two. The id values One and One_Game_Over make
			// tree manager 1's lumberjack die and play its death animation, then end the round
			// with PlayerId.One; Two and Two_Game_Over end it with PlayerId.Two.
			case TimbermanNetworkMessage.PlayerUpdate:
				PlayerUpdateMessage puMsg = BaseServerMessage.ReadMessage<PlayerUpdateMessage>(packet);
				int puDiedPlayerId = puMsg.diedPlayerId;
				if (puDiedPlayerId == (int)PlayerId.One || puDiedPlayerId == (int)PlayerId.One_Game_Over)
				{
					multiplayerScene.GetTreeManager(1).lumberJack.Die();
				}
				multiplayerScene.UpdateLumberJack(PlayerId.Two, puMsg);
				if (puDiedPlayerId == (int)PlayerId.One
				    || puDiedPlayerId == (int)PlayerId.Two
				    || puDiedPlayerId == (int)PlayerId.One_Game_Over
				    || puDiedPlayerId == (int)PlayerId.Two_Game_Over)
				{
					if (puDiedPlayerId == (int)PlayerId.One || puDiedPlayerId == (int)PlayerId.One_Game_Over)
					{
						multiplayerScene.GetTreeManager(1).lumberJack.playDie();
					}
					int playerId = (int)PlayerId.One;
					if (puDiedPlayerId == (int)PlayerId.One || puDiedPlayerId == (int)PlayerId.One_Game_Over)
					{
						playerId = (int)PlayerId.One;
					} else {
						playerId = (int)PlayerId.Two;
					}
					diedSend = true;
					multiplayerScene.LumberjackDied(playerId);
					OnLumberjackDied((PlayerId)playerId);
				}
				break;
			// Ready arrives only as a packet during Died. Update's Died branch then sees both
			// flags set and starts the next round.
			case TimbermanNetworkMessage.Ready:
				GetOpponentLobbyMember().isReady = true;
				multiplayerScene.SetReadyText((int)PlayerId.Two, true);
				break;
			default:
				break;
			}
		}
	}

	/// <summary>
	/// WarmUp disarms the watchdog. On the first round the previous rank is stored for the
	/// end-of-match panel before the round counter is raised.
	/// </summary>
	private void StartNewRound()
	{
		clientState = ClientState.WarmUp;

		if (currentRound == 0)
		{
			GameEngine.Instance.endMuliplayerPanel.lastRankValue = GameEngine.Instance.LastRank;
		}

		currentRound++;
		multiplayerScene.PlayNextRound();
	}

	/// <summary>
	/// Hands input and the collider to the local lumberjack only, then enters Playing, which turns
	/// on the update sends in Update. The refresh replaces lobbyMembers with fresh entries.
	/// </summary>
	public void StartGame()
	{
		multiplayerScene.setInputAllowed(PlayerId.One, true);
		multiplayerScene.SetLumberjackCollider(0, true);
		multiplayerScene.SetLumberjackCollider(1, false);
		clientState = ClientState.Playing;
		lastPlayerUpdate = Time.unscaledTime;
		GameEngine.Instance.StartNewMultiplayerGame();
		RefreshLobbyMembers();
	}
	
	/// <summary>
	/// Clears both ready flags, and the new lists discard any hits not yet sent.
	/// </summary>
	public void GameEnded()
	{
		multiplayerScene.SetReadyText((int)PlayerId.One, false);
		multiplayerScene.SetReadyText((int)PlayerId.Two, false);
		GetThisLobbyMember().isReady = false;
		GetOpponentLobbyMember().isReady = false;
		multiplayerScene.ShowPlayersReadyText();
		directions = new List<byte>();
		strengths = new List<byte>();
	}
	
	/// <summary>
	/// Each of these publishers writes member data only while a lobby exists.
	/// </summary>
	public void UpdateRankAndSkill()
	{
		if (steamNetwork.IsLobbyExist)
		{
			steamNetwork.SetLobbyMemberData("Skill", GameEngine.Instance.UpdatePlayerSkill(false).ToString());
			steamNetwork.SetLobbyMemberData("Rank", GameEngine.Instance.LastRank.ToString());
		}
	}
	
	public void UpdateBestScore()
	{
		if (steamNetwork.IsLobbyExist)
		{
			steamNetwork.SetLobbyMemberData("Best", GameEngine.Instance.BestPointsMulti.ToString());
		}
	}

	public void UpdateWinsScore()
	{
		if (steamNetwork.IsLobbyExist)
		{
			steamNetwork.SetLobbyMemberData("Wins", GameEngine.Instance.WinPointsMulti.ToString());
		}
	}

	void ResetWins()
	{
		currentRound = 0;
		pl1Wins = 0;
		pl2Wins = 0;
	}

	/// <summary>
	/// Returns to the None state. Closes any P2P session, clears the peer and lobby data, and
	/// zeroes the win tallies.
	/// </summary>
	public void Reset()
	{
		clientState = ClientState.None;
		lobbyMembers = new Dictionary<System.UInt64, LobbyMember>();
		thisPlayer = null;
		otherPlayer = null;
		isReady = false;
		isPrivateLobby = false;
		imServer = false;
		if (steamIDRemote.m_SteamID > 0)
		{
			steamNetwork.CloseP2PSessionWithUser(steamIDRemote);
		}
		steamIDRemote = CSteamID.Nil;
		diedSend = false;
		needRestart = false;
		ResetWins();
	}

	public void CreateLobby()
	{
		// The state is set before the request so that OnLobbyEnter can tell a public lobby from a
		// private one.
		clientState = ClientState.CreatingLobby;
		steamNetwork.CreateLobby(ELobbyType.k_ELobbyTypePublic);
	}
	
	public void CreatePrivateLobby()
	{
		clientState = ClientState.CreatingPrivateLobby;
		steamNetwork.CreateLobby(ELobbyType.k_ELobbyTypeFriendsOnly);
	}
	
	/// <summary>
	/// joinLobbyNow decides what OnLobbyMatchList does: false records the match count for
	/// selection, and true joins the first lobby at once.
	/// </summary>
	public void SearchGame()
	{
		joinLobbyNow = false;
		clientState = ClientState.SearchingLobby;
		steamNetwork.AddRequestLobbyListNearValueFilter("Skill", GameEngine.Instance.WinPointsMulti);
		steamNetwork.RequestLobbyList();
	}

	public void SearchGameNow()
	{
		joinLobbyNow = true;
		clientState = ClientState.SearchingLobby;
		steamNetwork.AddRequestLobbyListNearValueFilter("Skill", GameEngine.Instance.WinPointsMulti);
		steamNetwork.RequestLobbyList();
	}
	
	/// <summary>
	/// Switches to network mode and multiplayer gravity before the join. EnteringLobby makes a
	/// failed enter show "Failed to enter lobby!".
	/// </summary>
	void JoinLobby(CSteamID lobby)
	{
        GameEngine.Instance.ResetSinglePlayerVariables();
        GameEngine.Instance.mode = GameMode.NetworkMultiplayer;
        Physics.gravity = GameEngine.Instance.multiplayerGravity;
		clientState = ClientState.EnteringLobby;
		steamNetwork.JoinLobby(lobby);
	}
	
	/// <summary>
	/// Stops pending coroutines such as WaitForOpponentData, then loads the single-player scene.
	/// The LeavingLobby state makes EnvironmentInitialized call Reset once that scene is ready.
	/// </summary>
	void OnLeaveLobby()
	{
		StopAllCoroutines();
		if (steamIDRemote.m_SteamID > 0)
		{
			steamNetwork.CloseP2PSessionWithUser(steamIDRemote);
			steamIDRemote = CSteamID.Nil;
		}
		clientState = ClientState.LeavingLobby;
		multiplayerScene.PrepareScene(-1, -1, false, GameMode.SinglePlayer);
	}
	
	public void LeaveLobby()
	{
		OnLeaveLobby();
		steamNetwork.LeaveLobby();
	}
	
	public void InviteFriend()
	{
		steamNetwork.InviteFriendToLobby();
	}

	/// <summary>
	/// Player One maps to the local entry and every other id to the opponent; likewise for the
	/// getters below.
	/// </summary>
	public Texture2D GetPlayerAvatar(int playerId)
	{
		if (playerId == (int)PlayerId.One)
		{
			return steamNetwork.GetLobbyMemberAvatar(GetThisLobbyMember());
		}
		else
		{
			return steamNetwork.GetLobbyMemberAvatar(GetOpponentLobbyMember());
		}
	}

	/// <summary>
	/// Returns -1, or "?" for names, when the entry is missing, for example before the member data
	/// has arrived.
	/// </summary>
	public int GetPlayerSkill(int playerId)
	{
		if (playerId == (int)PlayerId.One)
		{
			if(GetThisLobbyMember() == null)
				return -1;
			return GetThisLobbyMember().skill; 
		}
		if(GetOpponentLobbyMember() == null)
			return -1;
		return GetOpponentLobbyMember().skill;
	}
	
	public int GetPlayerRank(int playerId)
	{
		if (playerId == (int)PlayerId.One)
		{
			if(GetThisLobbyMember() == null)
				return -1;
			return GetThisLobbyMember().rank;
		}
		if(GetOpponentLobbyMember() == null)
			return -1;
		return GetOpponentLobbyMember().rank;
	}

	public string GetPlayerName(int playerId)
	{
		if (playerId == (int)PlayerId.One)
		{
			if(GetThisLobbyMember() == null)
				return "?";

			return GetThisLobbyMember().name;
		}
		if(GetOpponentLobbyMember() == null)
			return "?";
		return GetOpponentLobbyMember().name;
	}

    /// <summary>
    /// Blocks input, shows the notice for 1.667 s, then falls back to creating a public lobby.
    /// </summary>
    private IEnumerator GameNotFoundDelay()
    {
		UIManager.instance.blockInputHard = true;

        multiplayerScene.ChangeStatusMsg("Game not found!\n Lobby will be created!");

        yield return new WaitForSeconds(1.667f);

        CreateLobby();
    }

	void ShowErrorMessage(string msg)
	{
		multiplayerScene.ShowMessagePanel(msg);
	}

	public void ConnectionFailed()
	{
		LeaveLobby();
	}
	
	public void EndOfMatch()
	{
		// Zeroing currentRound alone would send the next ready-up down the first-connect path, so
		// needRestart forces a scene reload instead.
		ResetWins();
		needRestart = true;
	}
	
	/// <summary>
	/// In Died the peers are linked over P2P, so readiness goes as a packet, and only when true.
	/// Otherwise it is written to lobby member data, which the peer reads in OnLobbyDataUpdate.
	/// </summary>
	public void ReadyState(bool state)
	{
		isReady = state;
		if (clientState == ClientState.Died)
		{
			if (isReady)
			{
				SendP2PPacket(new BaseServerMessage(TimbermanNetworkMessage.Ready));
			}
		} else {
			steamNetwork.SetLobbyMemberData("isReady", isReady.ToString());
		}
	}

	public void IncreaseWins()
	{
		// The opponent's Steam id goes with the win.
		GameEngine.Instance.IncreaseMultiWins(GetOpponentLobbyMember().steamID.m_SteamID);
		UpdateWinsScore();
	}

	void OnApplicationQuit()
	{
		// Quitting mid-round clears the win streaks. Exceptions are swallowed so the quit goes
		// ahead anyway.
		if (clientState == ClientState.Playing)
		{
			try
			{
				MultiplayerScene.ClearMatchWinCountInRow();
				MultiplayerScene.ClearRoundWinCountInRow();
			}
			catch (System.Exception)
			{
				// silent
			}
		}
	}
	
	/// <summary>
	/// Closes the session and, if the lobby still exists, clears the opponent's display and
	/// readiness. The owner then picks a new environment and seed, republishes the lobby data and
	/// reloads the scene in WaitingForLoadScene. If the lobby is gone this side leaves, unless it
	/// is already leaving or idle. Profile prefs are saved in every case.
	/// </summary>
	public void MemberLeft(ulong steamId)
	{		
		StopAllCoroutines();
		if (steamIDRemote.m_SteamID != 0)
		{
			steamNetwork.CloseP2PSessionWithUser(steamIDRemote);
			steamIDRemote = CSteamID.Nil;
		}
		if (steamNetwork.IsLobbyExist)
		{
			RefreshLobbyMembers();
			multiplayerScene.HideLumberjack(PlayerId.Two);
			multiplayerScene.HidePlayerAvatar((int)PlayerId.Two);
			multiplayerScene.HidePlayerName((int)PlayerId.Two);
			multiplayerScene.HideSkill((int)PlayerId.Two);
			multiplayerScene.HideRank((int)PlayerId.Two);
			isReady = false;
			needRestart = false;
			multiplayerScene.SetReadyText((int)PlayerId.One, false);
			multiplayerScene.SetReadyText((int)PlayerId.Two, false);
			multiplayerScene.ShowPlayersReadyText();
			if (steamNetwork.IamLobbyOwner)
			{
				currSeed = (int)(System.DateTime.Now.Ticks % int.MaxValue);
				currEnvId = Random.Range(0, GameEngine.Instance.environmentPrefabs.Length);
				// A departure after at least one round counts as a win for the player who stays.
				if (currentRound > 0)
				{
					multiplayerScene.IncreaseRoundWinCountInRow();
					multiplayerScene.IncreaseMatchWinCountInRow();
					
					// opponent is leaving, you win!
					GameEngine.Instance.IncreaseMultiWins(steamId);
					UpdateWinsScore();
				}
				ResetWins();
				steamNetwork.SetLobbyData("EnvId", currEnvId.ToString());
				steamNetwork.SetLobbyData("Seed", currSeed.ToString());
				steamNetwork.SetLobbyData("Skill", GameEngine.Instance.UpdatePlayerSkill(true).ToString());
				steamNetwork.SetLobbyData("Name", string.Format("{0}'s lobby", SteamFriends.GetPersonaName()));
				steamNetwork.SetLobbyMemberData("isReady", isReady.ToString());
				clientState = ClientState.WaitingForLoadScene;
				multiplayerScene.SetLumberjackCollider(0, false);
				multiplayerScene.setInputAllowed(PlayerId.One, false);
				multiplayerScene.PrepareScene(currEnvId, currSeed, false, GameMode.NetworkMultiplayer);
			}
		} else {
			if (clientState != ClientState.LeavingLobby 
				&& clientState != ClientState.None)
			{
				OnLeaveLobby();
			}
		}
		
		MyProfilePrefs.Save();
	}

	/// <summary>
	/// Restarts the wait for the newcomer's member data and cancels any earlier wait.
	/// </summary>
	public void MemberEntered(ulong steamId)
	{
		StopAllCoroutines();
		if (steamNetwork.GetNumLobbyMembers() > 1)
		{
			StartCoroutine("WaitForOpponentData");
		}
	}
	
	/// <summary>
	/// Shows a gray placeholder, then polls RefreshLobbyMembers each frame until it succeeds or 10
	/// s pass. A success pads the wait to at least 0.167 s; for example, success at 0.05 s waits a
	/// further 0.117 s. After a timeout it goes on with whatever data it has, and the presentation
	/// runs only if the opponent is still there.
	/// </summary>
	IEnumerator WaitForOpponentData()
	{
		float StartTime = Time.realtimeSinceStartup;
		RefreshLobbyMembers();
		multiplayerScene.SetUpGrayLumberJack(PlayerId.Two);
		multiplayerScene.RefreshPlayerAvatar((int)PlayerId.Two);
		
		bool exit = false;
		do
		{
			exit = RefreshLobbyMembers();
			float time = Time.realtimeSinceStartup - StartTime;
			// gives up after 10 seconds
			if(time > 10.0f)
			{
				Debug.LogError("TimeOut! Failed to refresh lobby member!");
				break;
			}
			if(!exit)
			{
				yield return null;
			} else if ((time) < 0.167f)
			{
				yield return new WaitForSeconds((0.167f - time));
			}
		}
		while(!exit);

		multiplayerScene.SetUpLumberJack(GetOpponentLobbyMember(), PlayerId.Two);
		multiplayerScene.RefreshPlayerName((int)PlayerId.Two);
		multiplayerScene.RefreshPlayerRank((int)PlayerId.Two);
		multiplayerScene.RefreshPlayerSkill((int)PlayerId.Two);
		if (steamNetwork.IsLobbyExist)
		{
			if (steamNetwork.GetNumLobbyMembers() > 1)
			{
				StartCoroutine("OpponentPresentation");
			}
		}
	}

	/// <summary>
	/// Shows the opponent panel for 3.1 s and the lobby panel for 0.3 s. WaitingForReady then
	/// starts a 60 s watchdog, and the ready toggle is enabled.
	/// </summary>
	IEnumerator OpponentPresentation()
	{
		clientState = ClientState.Presentation;
		LobbyMember opponent = GetOpponentLobbyMember();
		multiplayerScene.ChangeStatusMsg(" ");

        multiplayerScene.opponentPanel.UpdateInfo(opponent.rank, opponent.skill, opponent.name, multiplayerScene.GetPlayerTwoAvatarTexture());
		GameEngine.Instance.DismissPanel(PanelId.LobbyPanel, null);
		GameEngine.Instance.BringInPanel(PanelId.OpponentPanel, null);
		yield return new WaitForSeconds(3.1f);
		GameEngine.Instance.DismissPanel(PanelId.OpponentPanel, null);
		GameEngine.Instance.BringInPanel(PanelId.LobbyPanel, null);
		yield return new WaitForSeconds(0.3f);
		clientState = ClientState.WaitingForReady;
		multiplayerScene.SetReadyToggleButtonEnabled(true);
	}
	
	/// <summary>
	/// These receiver callbacks do nothing here.
	/// </summary>
	public void OnFavoritesListChanged(FavoritesListChanged_t pCallback)
	{
	}
	
	public void OnLobbyInvite(LobbyInvite_t pCallback)
	{
	}

	/// <summary>
	/// On success it publishes the seven member keys that RefreshLobbyMembers expects. The owner
	/// chooses and publishes the seed and environment, while a joiner reads them and leaves if
	/// either fails to parse. Both end in WaitingForLoadScene, which EnvironmentInitialized handles
	/// after the scene loads. On failure the error text depends on the state.
	/// </summary>
	public void OnLobbyEnter(LobbyEnter_t pCallback, EChatRoomEnterResponse enterStatus)
	{
		if(enterStatus == EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
		{
			GameEngine.Instance.mode = GameMode.NetworkMultiplayer;

			isReady = false;
			currentRound = 0;

			steamNetwork.SetLobbyMemberData("Name", SteamFriends.GetPersonaName());
			steamNetwork.SetLobbyMemberData("isReady", isReady.ToString());
			steamNetwork.SetLobbyMemberData("lumberId", GameEngine.Instance.CurrentLumber.ToString());
			steamNetwork.SetLobbyMemberData("Best", GameEngine.Instance.BestPointsMulti.ToString());
			steamNetwork.SetLobbyMemberData("Wins", GameEngine.Instance.WinPointsMulti.ToString());
			steamNetwork.SetLobbyMemberData("Skill", GameEngine.Instance.UpdatePlayerSkill(false).ToString());
			steamNetwork.SetLobbyMemberData("Rank", GameEngine.Instance.LastRank.ToString());
			RefreshLobbyMembers();
			
			multiplayerScene.ShowPlayersReadyText();
			if (steamNetwork.IamLobbyOwner)
			{
				if (clientState == ClientState.CreatingPrivateLobby)
				{
					isPrivateLobby = true;
				} else {
					isPrivateLobby = false;
				}

				int seed = (int)(System.DateTime.Now.Ticks % int.MaxValue);
				int envId = Random.Range(0, GameEngine.Instance.environmentPrefabs.Length);
				steamNetwork.SetLobbyData("Skill", GameEngine.Instance.UpdatePlayerSkill(true).ToString());
				steamNetwork.SetLobbyData("Rank", GameEngine.Instance.LastRank.ToString());
				steamNetwork.SetLobbyData("Name", string.Format("{0}'s lobby", SteamFriends.GetPersonaName()));
				
				steamNetwork.SetLobbyData("EnvId", envId.ToString());
				steamNetwork.SetLobbyData("Seed", seed.ToString());
				currSeed = seed;
				currEnvId = envId;
				// The third argument is true only on the owner's path.
				multiplayerScene.PrepareScene(envId, seed, true, GameMode.NetworkMultiplayer);
				
				multiplayerScene.RefreshPlayerAvatar((int)PlayerId.One);
				multiplayerScene.RefreshPlayerName((int)PlayerId.One);
				multiplayerScene.RefreshPlayerSkill((int)PlayerId.One);
				multiplayerScene.RefreshPlayerRank((int)PlayerId.One);
				multiplayerScene.HidePlayerAvatar((int)PlayerId.Two); 
				multiplayerScene.HidePlayerName((int)PlayerId.Two);
				multiplayerScene.HideSkill((int)PlayerId.Two);
				multiplayerScene.HideRank((int)PlayerId.Two);
			}
			else  
			{
				int seed = -1;
				int envId = -1;
				if (!int.TryParse(steamNetwork.GetLobbyData("Seed"), out seed))
				{
					if (Platform.Current.AllowDebug)
					{
						Debug.Log("Failed on parse Lobby Seed! Leaving lobby...");
					}
					LeaveLobby();
					return;
				}

				if (!int.TryParse(steamNetwork.GetLobbyData("EnvId"), out envId))
				{
					if (Platform.Current.AllowDebug)
					{
						Debug.Log("Failed on parse Lobby EnvId! Leaving lobby...");
					}
					LeaveLobby();
					return;
				}

				currSeed = seed; 
				currEnvId = envId;

				multiplayerScene.PrepareScene(envId, seed, false, GameMode.NetworkMultiplayer);
				
				multiplayerScene.RefreshPlayerAvatar((int)PlayerId.One);
				multiplayerScene.RefreshPlayerName((int)PlayerId.One);
				multiplayerScene.RefreshPlayerSkill((int)PlayerId.One);
				multiplayerScene.RefreshPlayerRank((int)PlayerId.One);
				multiplayerScene.HidePlayerAvatar((int)PlayerId.Two);
				multiplayerScene.HidePlayerName((int)PlayerId.Two);
				multiplayerScene.HideSkill((int)PlayerId.Two);
				multiplayerScene.HideRank((int)PlayerId.Two);
			}
			clientState = ClientState.WaitingForLoadScene;
		} else if (clientState == ClientState.CreatingLobby) {
			ShowErrorMessage("Failed to created lobby!");
		} else if (clientState == ClientState.EnteringLobby) {
			ShowErrorMessage("Failed to enter lobby!");
		}
	}
	
	/// <summary>
	/// Re-reads the opponent's isReady member data; a missing or unparseable value counts as not
	/// ready. Returns false when there is no opponent.
	/// </summary>
	private bool CheckIfAllReady()
	{
		LobbyMember opponent = GetOpponentLobbyMember();
		if (opponent == null)
		{
			return false;
		}
		bool isOppReady = false;
		if (bool.TryParse(steamNetwork.GetLobbyMemberData(opponent.steamID, "isReady"), out isOppReady))
		{
			opponent.isReady = isOppReady;
		} else {
			opponent.isReady = false;
		}
		return isReady && opponent.isReady;
	}
	
	/// <summary>
	/// Reliable sends. The overloads without an id target otherPlayer, which is null until a
	/// connection has been set up.
	/// </summary>
	public bool SendP2PPacket(BaseServerMessage message)
	{
		return SendP2PPacket(otherPlayer.steamID, message);
	}

	public bool SendP2PPacket(CSteamID steamIDRemote, BaseServerMessage message)
	{
		return SendP2PPacket(steamIDRemote, message.ToBytes());
	}

	public bool SendP2PPacket(CSteamID steamIDRemote, byte[] data)
	{
		return SteamNetworking.SendP2PPacket(steamIDRemote, data, (uint)data.Length, EP2PSend.k_EP2PSendReliable);
	}
	
	/// <summary>
	/// Unreliable sends, used here only for pings.
	/// </summary>
	public bool SendP2PPacketUnreliable(BaseServerMessage message)
	{
		return SendP2PPacketUnreliable(otherPlayer.steamID, message);
	}

	public bool SendP2PPacketUnreliable(CSteamID steamIDRemote, BaseServerMessage message)
	{
		return SendP2PPacketUnreliable(steamIDRemote, message.ToBytes());
	}

	public bool SendP2PPacketUnreliable(CSteamID steamIDRemote, byte[] data)
	{
		return SteamNetworking.SendP2PPacket(steamIDRemote, data, (uint)data.Length, EP2PSend.k_EP2PSendUnreliable);
	}
	

	public void OnLobbyDataUpdate(LobbyDataUpdate_t pCallback)
	{
		// A zero m_bSuccess means the update failed, and it is ignored.
		if (pCallback.m_bSuccess == 0)
		{
			return;
		}
		switch (clientState)
		{
		case ClientState.WaitingForReady:
		case ClientState.Died:
			bool allReady = CheckIfAllReady();
			multiplayerScene.SetReadyText((int)PlayerId.Two, GetOpponentLobbyMember().isReady);
			if (allReady)
			{
				PlayersReadyInLobby();
			}
			break;
		default:
			break;
		}
		// Resyncs the environment from lobby data after any update. int.TryParse writes 0 to the
		// field when the value is missing.
		int.TryParse(steamNetwork.GetLobbyData("Seed"), out currSeed);
		int.TryParse(steamNetwork.GetLobbyData("EnvId"), out currEnvId);
	}

	private void PlayersReadyInLobby()
	{
		imServer = steamNetwork.IamLobbyOwner;
        // After the first round, or after EndOfMatch, the scene is rebuilt.
        // EnvironmentInitialized's RestartingScene branch then sets up the peers and sends
        // Connect.
        if (currentRound > 0 || needRestart)
        {
			UIManager.instance.blockInputHard = true;

            clientState = ClientState.RestartingScene;
			GameEngine.Instance.DismissPanel(PanelId.LobbyPanel, null);
			multiplayerScene.PrepareSceneAgain(currEnvId, currSeed, GameMode.NetworkMultiplayer);
        }
        else 
        {
            // First round: the peers are set up here and the owner starts the Connect handshake
            // directly.
            imServer = steamNetwork.IamLobbyOwner;
            otherPlayer = new LobbyMember(GetOpponentLobbyMember());
            steamIDRemote = otherPlayer.steamID;
            thisPlayer = new LobbyMember(GetThisLobbyMember());
            diedSend = false;
            multiplayerScene.GetTreeManager(0).networkClient = this;
            multiplayerScene.GetTreeManager(1).networkClient = this;
            lastNetworkMessageTime = Time.unscaledTime;
			UIManager.instance.blockInputHard = true;
            clientState = ClientState.Connecting;
			GameEngine.Instance.DismissPanel(PanelId.LobbyPanel, null);
            if (imServer) {
                SendP2PPacket(new BaseServerMessage(TimbermanNetworkMessage.Connect));
            }
        }
	}
	
	public bool IsLocalPlayer(int playerId)
	{
		return playerId == (int)PlayerId.One;
	}
	
	/// <summary>
	/// Only local hits are buffered; the opponent's arrive in PlayerUpdate packets.
	/// </summary>
	public void TreeHitted(int playerId, bool left, int strength) {
		if (playerId == (int)PlayerId.One)
		{
			OnTreeHitted(left, strength);
		}
	}
	
	private void OnTreeHitted(bool left, int strength) {
		// Left is encoded as 1 and right as 0. The strength is cast to byte, so a value of 300
		// would wrap to 44.
		directions.Add(left ? (byte)1 : (byte)0);
		strengths.Add((byte)strength);
	}

	public void TreeCutted(int playerId) {
		// The server flag goes along so the scene can tell which peer handles the cut.
		multiplayerScene.HandleTreeCuted((PlayerId)playerId, imServer);
	}
	
	/// <summary>
	/// The id is recorded from the other side's point of view: a death of One stores Two, and a
	/// death of Two stores One. The stripe case adds 10. Clearing diedSend lets Update send the
	/// final message.
	/// </summary>
	public void LuberjackDied(int playerId, bool dieByStripe)
	{
		if (playerId == (int)PlayerId.One)
		{
			diedPlayerId = (byte)PlayerId.Two;
		} else {
			diedPlayerId = (byte)PlayerId.One;
		}
		if (dieByStripe)
		{
			diedPlayerId += 10;
		}
		diedSend = false;
		OnLumberjackDied((PlayerId)playerId);
	}

	/// <summary>
	/// The Died guard stops a local detection and a received death from counting the same round
	/// twice. If player One died, player two gains the win, and vice versa.
	/// </summary>
	private void OnLumberjackDied(PlayerId playerId)
	{
		if (clientState == ClientState.Died)
		{
			return;
		}

		GameEngine.Instance.handlePlayerDiedInMultiplayer();

		// Runs before the state becomes Died, so the cleared flag goes to lobby member data and
		// not as a packet.
		ReadyState(false);
		clientState = ClientState.Died;
		GetThisLobbyMember().isReady = false;
		GetOpponentLobbyMember().isReady = false;
		if (playerId == PlayerId.One)
		{
			pl2Wins++;
			multiplayerScene.OnMultiplayerRoundEnd(false);
		}
		else 
		{
			pl1Wins++;
			multiplayerScene.OnMultiplayerRoundEnd(true);
		}

		GameEngine.Instance.UpdatePlayerSkill(true);
		GameEngine.Instance.CheckUnlockedTimbermansNumber();	

		multiplayerScene.setInputAllowed(PlayerId.One, false);

		MyProfilePrefs.Save();
	}

	/// <summary>
	/// Leaves the lobby when it is gone or the player is alone; otherwise it only updates the
	/// status line while the opponent is not ready.
	/// </summary>
	public void ToggleReady()
	{
		if (steamNetwork.IsLobbyExist && steamNetwork.GetNumLobbyMembers() > 1)
		{
			if (!GetOpponentLobbyMember().isReady)
			{
				multiplayerScene.ChangeStatusMsg("Waiting for ready...");
			}
		}
		else
		{
			LeaveLobby();
		}
	}
	
	public void OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
	{
		// Disconnected, kicked and left are all handled as a departure. Entered starts loading the
		// newcomer, and other changes are ignored.
		switch ((EChatMemberStateChange)pCallback.m_rgfChatMemberStateChange)
		{
		case EChatMemberStateChange.k_EChatMemberStateChangeDisconnected:
		case EChatMemberStateChange.k_EChatMemberStateChangeKicked:
		case EChatMemberStateChange.k_EChatMemberStateChangeLeft:
			MemberLeft(pCallback.m_ulSteamIDUserChanged);
			break;
		case EChatMemberStateChange.k_EChatMemberStateChangeEntered:
			MemberEntered(pCallback.m_ulSteamIDUserChanged);
			break;
		default:
			break;
		}
	}

	public void OnLobbyChatMsg(LobbyChatMsg_t pCallback)
	{
	}
	
	/// <summary>
	/// Moves to EnteringLobby if the lobby exists; otherwise it shows an error.
	/// </summary>
	public void OnLobbyGameCreated(LobbyGameCreated_t pCallback)
	{
		if (steamNetwork.IsLobbyExist)
		{
			clientState = ClientState.EnteringLobby;
		} else {
			ShowErrorMessage("Created lobby doesn't exist!");
		}
	}
	
	public void OnLobbyMatchList(LobbyMatchList_t pCallback, bool bIOFailure)
	{
		// With matches and joinLobbyNow, it joins the first lobby. A zero id, no matches or an I/O
		// failure all fall back to GameNotFoundDelay.
		if (!bIOFailure && pCallback.m_nLobbiesMatching > 0)
		{
			if (joinLobbyNow)
			{
				CSteamID lobbyID = steamNetwork.GetLobbyByIndex(0);
				if (lobbyID.m_SteamID > 0)
				{
					clientState = ClientState.EnteringLobby;
					steamNetwork.JoinLobby(lobbyID);
				} else {
					if (Platform.Current.AllowDebug)
					{
						Debug.Log("Lobby not found!");
					}
					StartCoroutine(GameNotFoundDelay());
				}
				return;
			} else {
				// Otherwise it records at most 10 matches and waits in SelectingLobby.
				m_LobbyCount = (uint)Mathf.Clamp(pCallback.m_nLobbiesMatching, 0f, 10f);
				clientState = ClientState.SelectingLobby;
			}
		} else {
			if (Platform.Current.AllowDebug)
			{
				Debug.Log("Lobby not found!");
			}
			StartCoroutine(GameNotFoundDelay());
		}
	}
	
	public void OnLobbyKicked(LobbyKicked_t pCallback)
	{
	}
	
	public void OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure)
	{
		// The listed result codes each show a message; other codes show nothing.
		if (!bIOFailure || pCallback.m_eResult != EResult.k_EResultOK)
		{
			switch (pCallback.m_eResult)
			{
			case EResult.k_EResultNoConnection:
				ShowErrorMessage("Steam client doesn't have a connection!");
				break;
			case EResult.k_EResultTimeout:
				ShowErrorMessage("Steam servers didn't respond!");
				break;
			case EResult.k_EResultFail:
				ShowErrorMessage("Unknown internal error!");
				break;
			case EResult.k_EResultAccessDenied:
				ShowErrorMessage("You don't have rights to create lobby!");
				break;
			case EResult.k_EResultLimitExceeded:
				ShowErrorMessage("Your game client has created too many lobbies!");
				break;
			}
		}
	}

	public void OnFavoritesListAccountsUpdated(FavoritesListAccountsUpdated_t pCallback)
	{
	}
	
	/// <summary>
	/// Joins the lobby named in the request through the same path as an invite.
	/// </summary>
	public void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
	{
		JoinLobby(pCallback.m_steamIDLobby);
	}

	public void OnP2PSessionRequest(P2PSessionRequest_t pCallback)
	{
		// Accepts a session only from the current opponent, so requests arriving before
		// PlayersReadyInLobby has set otherPlayer are ignored.
		if (otherPlayer != null && pCallback.m_steamIDRemote == otherPlayer.steamID)
		{
			steamNetwork.AcceptP2PSessionWithUser(otherPlayer.steamID);
		}
	}
	
	public void OnP2PSessionConnectFail(P2PSessionConnectFail_t pCallback)
	{
		Debug.LogWarning("P2PFAILED " + pCallback.m_eP2PSessionError);
		// The failure is logged always, but shown to the player only while connecting.
		if (clientState == ClientState.Connecting)
		{
			ShowErrorMessage("P2P connection fail: " + pCallback.m_eP2PSessionError);
		}
	}

	public void OnSocketStatusCallback(SocketStatusCallback_t pCallback)
	{
		Debug.Log("SocketStatus " + pCallback.m_eSNetSocketState);
	}

	public string GetLocalPlayerName()
	{
		return SteamFriends.GetPersonaName();
	}

	public void OnNetworkClientUpdate(MsgClientSendLocalUpdate_t msg)
	{
	}
}
