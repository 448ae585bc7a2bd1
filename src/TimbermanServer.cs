/*
 * Runs a two-player Steam game server from a Unity component. Start registers the Steam callbacks
 * and initialises the server. Each Update then pumps callbacks, drains incoming P2P packets,
 * refreshes server details, times out silent clients, advances the round state machine and
 * broadcasts a world update. A joining client holds a pendingClientData slot while Steam validates
 * its ticket, and the validation callback either moves it into a clientData slot, whose index is
 * its player position, or rejects it. Client updates reach MultiplayerManager only when their
 * position matches the sender's slot.
 */
using System.IO;
using Steamworks;
using UnityEngine;

public class TimbermanServer : MonoBehaviour
{
	public string gameDir = "Timberman";
	public string productName = "Timberman";
	public string gameDescription = "Timberman";
	public string serverVersion = "1.0.0.0";
	public int timbermanServerPort = 27015;
	public int timbermanMasterServerUpdaterPort = 27016;
    public int timbermanAuthenticationPort = 8766;

	public EServerMode serverMode = EServerMode.eServerModeAuthenticationAndSecure;
	public string m_sServerName = "Jordan's Timberman server";

	public const int MAX_PLAYERS = 2;
    /// <summary>
    /// Authenticated players by slot. The slot index is the position sent to the player on
    /// admission, and each of its updates must carry that position. Both arrays are filled at
    /// construction, so every slot can be cleared or copied into.
    /// </summary>
    protected ClientConnectionData_t[] clientData = new ClientConnectionData_t[MAX_PLAYERS] { new ClientConnectionData_t(), new ClientConnectionData_t() };
    /// <summary>
    /// Clients whose ticket Steam is still validating. A slot becomes active only after
    /// BeginAuthSession succeeds. It is cleared when the ticket is rejected, when the entry moves
    /// to clientData, or when the client leaves.
    /// </summary>
    protected ClientConnectionData_t[] pendingClientData = new ClientConnectionData_t[MAX_PLAYERS] { new ClientConnectionData_t(), new ClientConnectionData_t() };
	/// <summary>
	/// Per-slot scores reported to Steam with each player's name. They are zeroed at server start,
	/// when a player is removed, and when a round starts from waiting.
	/// </summary>
	protected uint[] playerScores = new uint[MAX_PLAYERS];

    /// <summary>
    /// Passed to InitGameServer as the bind address; INADDR_ANY (0) means listen on every local
    /// interface.
    /// </summary>
    public uint IP = INADDR_ANY;

	// How long should we wait after a server update before we assume the client is no longer available?
	public const float SERVER_TIMEOUT_SECONDS = 5.0f;

	/// <summary>
	/// Delay, counted from the last state change, before the waiting, draw and winner states move
	/// the server to active.
	/// </summary>
	public const float SECONDS_BETWEEN_ROUNDS = 4.0f;

	// How many players are playing right now?
	public int m_uPlayerCount;

	// Which player won the game?
	public int m_uPlayerWhoWonGame;

	public enum ServerState
	{
		k_EServerWaitingForPlayers,
		k_EServerActive,
		k_EServerDraw,
		k_EServerWinner,
		k_EServerExiting
	};

	public ServerState m_eGameState;

	/// <summary>
	/// Unscaled time of the last state change or of server start, so Unity's time scale does not
	/// stretch round delays.
	/// </summary>
	public float m_ulStateTransitionTime;
	public float m_ulLastServerUpdateTick;
	/// <summary>
	/// Maximum world broadcasts per second: SendUpdateDataToAllClients sends only when at least
	/// 1/60 s, about 16.7 ms, has passed since m_ulLastServerUpdateTick.
	/// </summary>
	public const float SERVER_UPDATE_SEND_RATE = 60.0f;

	// Steam callbacks
	protected bool m_bConnectedToSteam;
	/// <summary>
	/// The callback handles are kept in fields so the registrations stay alive for the component's
	/// lifetime.
	/// </summary>
	protected Callback<SteamServersConnected_t> m_CallbackSteamServersConnected;
	protected Callback<SteamServersDisconnected_t> m_CallbackSteamServersDisconnected;
	protected Callback<SteamServerConnectFailure_t> m_CallbackSteamServerConnectFailure;
	protected Callback<GSPolicyResponse_t> m_CallbackPolicyResponse;
	protected Callback<ValidateAuthTicketResponse_t> m_CallbackValidateAuthTicketResponse;
	protected Callback<P2PSessionConnectFail_t> m_CallbackP2PSessionConnectFail;
	protected Callback<P2PSessionRequest_t> m_CallbackP2PSessionRequest;

	/// <summary>
	/// Looked up lazily on the same GameObject the first time server details or client updates need
	/// it.
	/// </summary>
	MultiplayerManager multiplayerManager;

	public const uint INADDR_ANY = 0;


	// Use this for initialization
	void Start()
	{
		// Callbacks are registered before the server logs on, so the connection, policy and auth
		// results that GameServer.RunCallbacks delivers during Update already have handlers.
		Init();
		StartServer();
    }

	void Init()
	{
		// Are we connected to the steam back end?
		m_bConnectedToSteam = false;

		// Register our callbacks
		this.m_CallbackSteamServersConnected = Callback<SteamServersConnected_t>.Create( OnSteamServersConnected );
		this.m_CallbackSteamServersDisconnected = Callback<SteamServersDisconnected_t>.Create( OnSteamServersDisconnected );
		this.m_CallbackSteamServerConnectFailure = Callback<SteamServerConnectFailure_t>.Create( OnSteamServerConnectFailure );
		this.m_CallbackPolicyResponse = Callback<GSPolicyResponse_t>.Create( OnPolicyResponse );
        this.m_CallbackValidateAuthTicketResponse = Callback<ValidateAuthTicketResponse_t>.Create( OnValidateAuthTicketResponse );
		this.m_CallbackP2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create( OnP2PSessionConnectFail );
		this.m_CallbackP2PSessionRequest = Callback<P2PSessionRequest_t>.Create( OnP2PSessionRequest );
	}

	/*
==================
StartServer

Actually start the server running - starts the master server, sets up the Master Server Updater,
and logs in to the Steam back-end.
==================
*/
	void StartServer()
	{
		// Both ports are cast to ushort, so they must fit in 0–65535. On failure nothing below
		// runs: the server never logs on, and the slots and state keep their field initial values.
		if ( SteamGameServer.InitGameServer( IP, (ushort)this.timbermanServerPort, (ushort)this.timbermanMasterServerUpdaterPort,
		                                      (uint)this.serverMode, new AppId_t(398710), this.serverVersion ) == false )
		{
			Debug.Log("SteamGameServer_Init call failed");
			return;
		}


		SteamGameServer.SetModDir(gameDir);
		SteamGameServer.SetProduct(productName);
		SteamGameServer.SetGameDescription(gameDescription);

		// The logon result arrives later through OnSteamServersConnected or
		// OnSteamServerConnectFailure; heartbeats keep Steam's master server told that this server
		// is up.
		SteamGameServer.LogOnAnonymous();
		SteamGameServer.EnableHeartbeats( true );

		// The waiting-for-players timer starts here, so the first round cannot go active until
		// SECONDS_BETWEEN_ROUNDS after start.
		m_ulStateTransitionTime = Time.unscaledTime;
		m_ulLastServerUpdateTick = 0.0f;

		m_eGameState = ServerState.k_EServerWaitingForPlayers;
		for (int i = 0; i < MAX_PLAYERS; ++i)
		{
			clientData[i].Clear();
			pendingClientData[i].Clear();
			playerScores[i] = 0;
		}
		m_uPlayerWhoWonGame = 0;
	}


	void OnDestroy()
	{
		DestroyServer();
	}

	/// <summary>
	/// Heartbeats stop first. Every active client then gets a server-exiting packet while the
	/// server is still logged on, and logging off and shutting down come last.
	/// </summary>
	void DestroyServer()
	{
		SteamGameServer.EnableHeartbeats( false );

		for (int i = 0; i < MAX_PLAYERS; ++i)
		{
			var msg = new MsgServerExiting_t();
			var bytes = msg.ToBytes();

			if (clientData[i].m_bActive)
				BSendDataToClient(i, bytes);
		}


		SteamGameServer.LogOff();
		GameServer.Shutdown();
	}

	/// <summary>
	/// Every session request is accepted; admission to the game is decided later by the
	/// begin-authentication message and Steam's ticket validation.
	/// </summary>
	void OnP2PSessionRequest( P2PSessionRequest_t pCallback )
	{
		SteamGameServerNetworking.AcceptP2PSessionWithUser( pCallback.m_steamIDRemote );
	}

	/// <summary>
	/// Only active authenticated slots are compared, and the first slot holding the failed peer's
	/// SteamID is removed.
	/// </summary>
	void OnP2PSessionConnectFail( P2PSessionConnectFail_t pCallback )
    {
        // see if we were talking to this guy, and if so drop them
        for ( int i=0; i < MAX_PLAYERS; ++i ) {
            if ( !clientData[i].m_bActive )
                continue;

			if ( clientData[i].m_SteamIDUser == pCallback.m_steamIDRemote )
			{
				Debug.LogWarning("Disconnected dropped user");
				RemovePlayerFromServer( i );
				break;
			}
		}
	}


	//-----------------------------------------------------------------------------
	// Purpose: Sends a P2P packet to the specified user
	//-----------------------------------------------------------------------------
	public bool BSendDataToClient(int timbermanIndex, byte[] data)
	{
		// Indexes at MAX_PLAYERS or above return false without sending. Game data goes out
		// unreliably here, while the pending-client variant below sends reliably.
		if (timbermanIndex >= MAX_PLAYERS)
			return false;

		bool bResult = SteamGameServerNetworking.SendP2PPacket( clientData[timbermanIndex].m_SteamIDUser, data, (uint)data.Length, EP2PSend.k_EP2PSendUnreliable );
		if ( !bResult )
		{
			Debug.LogWarning("Failed sending data to a client\n");
		}

		return bResult;
	}


    public bool BSendDataToPendingClient(int timbermanIndex, byte[] data)
    {
        if ( timbermanIndex >= MAX_PLAYERS )
            return false;

        bool bResult = SteamGameServerNetworking.SendP2PPacket( pendingClientData[timbermanIndex].m_SteamIDUser, data, (uint)data.Length, EP2PSend.k_EP2PSendReliable );
        if ( !bResult )
        {
			Debug.LogWarning("Failed sending data to a pending client\n");
		}

        return bResult;
    }


	/// <summary>
	/// Puts a client into a pending slot and starts Steam ticket validation; the result arrives
	/// later in OnValidateAuthTicketResponse. A sender whose SteamID is already in clientData is
	/// ignored. Pending and active players count toward the limit together, so with one player
	/// admitted and one pending, a third request (2 ≥ 2) is rejected.
	/// </summary>
	void OnClientBeginAuthentication( CSteamID steamIDClient, byte[] token)
    {
        // First, do we already have this user?
        for (int i=0; i < MAX_PLAYERS; ++i ) {
			if ( clientData[i].m_SteamIDUser == steamIDClient )
            {
				Debug.Log( string.Format("User {0} already authenticated", steamIDClient.m_SteamID) );
				return;
            }
        }

        // Count how many people we have in the server
        int numPlayers = 0;
        for ( int i=0; i < MAX_PLAYERS; ++i ) {
            if ( pendingClientData[i].m_bActive )
                numPlayers ++;
            if ( clientData[i].m_bActive )
                numPlayers ++;
        }

        if ( numPlayers >= MAX_PLAYERS ) {
            var msg = new MsgServerFailAuthentication_t();
            var bytes = msg.ToBytes();

            SteamGameServerNetworking.SendP2PPacket( steamIDClient, bytes, (uint)bytes.Length, EP2PSend.k_EP2PSendReliable );
            return;
        }

        for ( int i=0; i < MAX_PLAYERS; ++i ) {
			if ( pendingClientData[i].m_bActive == false )
            {
                pendingClientData[i].m_ulTickCountLastData = Time.unscaledTime;

				// If BeginAuthSession refuses the ticket, the client gets a rejection and the slot
				// stays inactive; the loop still stops after trying the first free slot.
				var ret = SteamGameServer.BeginAuthSession(token, token.Length, steamIDClient);
				if ( ret != EBeginAuthSessionResult.k_EBeginAuthSessionResultOK )
                {
                    // Send a rejection message to client
                    var msg = new MsgServerFailAuthentication_t();
                    var bytes = msg.ToBytes();

                    SteamGameServerNetworking.SendP2PPacket( steamIDClient, bytes, (uint)bytes.Length, EP2PSend.k_EP2PSendReliable );
                } else {
    				pendingClientData[i].m_SteamIDUser = steamIDClient;
    				pendingClientData[i].m_bActive = true;
                }

				break;
            }
		}
    }


	/// <summary>
	/// Does nothing unless the pending slot at this index is still active.
	/// </summary>
	protected void OnAuthCompleted(bool bAuthSuccessful, int iPendingAuthIndex)
    {
        if( pendingClientData[iPendingAuthIndex].m_bActive == false )
        {
            Debug.LogWarning("Got auth completed callback for client who is not pending");
            return;
		}


		// For a rejected ticket, the Steam auth session is ended, the client is told, and the
		// pending slot is freed.
		if ( bAuthSuccessful == false )
        {
  			// Tell the GS the user is leaving the server
  			SteamGameServer.EndAuthSession (pendingClientData[iPendingAuthIndex].m_SteamIDUser );
            // Send a rejection message to client
            var msg = new MsgServerFailAuthentication_t();
            var bytes = msg.ToBytes();

            SteamGameServerNetworking.SendP2PPacket( pendingClientData[iPendingAuthIndex].m_SteamIDUser, bytes, (uint)bytes.Length, EP2PSend.k_EP2PSendReliable );

            // clear his data
            pendingClientData[iPendingAuthIndex].Clear();

            return;
        }

        // Add him to the player list, now that he has successfully authenticated
        bool added = false;
        for ( uint i = 0; i < MAX_PLAYERS; ++i )
        {
            if ( !clientData[i].m_bActive )
            {
                // Pending data is copied into the first free player slot and then cleared. The
                // last-data time is refreshed so the five-second timeout counts from admission,
                // not from the request.
                clientData[i].CopyFrom( pendingClientData[iPendingAuthIndex] );
                pendingClientData[iPendingAuthIndex].Clear();
				clientData[i].m_ulTickCountLastData = Time.unscaledTime;

				var msg = new MsgServerPassAuthentication_t();
				// The slot index is sent as the player's position, which the player's later
				// updates must carry.
				msg.SetPlayerPosition(i);
				BSendDataToClient((int)i, msg.ToBytes());

				added = true;

				break;

            }
        }

        // Got room for him, start the game is everyone is here
        if ( added )
        {
            int players = 0;
            for ( int i = 0; i < MAX_PLAYERS; ++i )
            {
                if ( clientData[i].m_bActive )
                    players++;
            }

            if ( players == MAX_PLAYERS )
            {
                if ( m_eGameState != ServerState.k_EServerWaitingForPlayers )
                    SetGameState( ServerState.k_EServerDraw );
            }
        }
    }


    void ResetScores()
    {
		for (int i = 0; i < MAX_PLAYERS; ++i)
			playerScores[i] = 0;
    }


	/// <summary>
	/// Positions at MAX_PLAYERS or above are logged and ignored. Otherwise the score is zeroed, and
	/// Steam's auth session is ended with the slot's SteamID before the slot is cleared for reuse.
	/// </summary>
	void RemovePlayerFromServer( int uTimbermanPosition )
    {
        if ( uTimbermanPosition >= MAX_PLAYERS )
        {
            Debug.LogWarning("Trying to remove ship at invalid position\n");
			return;
        }
        
        Debug.Log("Removing a Timberman\n");

		playerScores[uTimbermanPosition] = 0;

        // tell the GS this user has left the server
		SteamGameServer.EndAuthSession( clientData[uTimbermanPosition].m_SteamIDUser );

        // free the slot up for the next player
		clientData[uTimbermanPosition].Clear();
    }


    /// <summary>
    /// A request for the current state is ignored, so repeated calls keep the original transition
    /// time. Scores and trees are reset only when going from waiting-for-players to active; a draw
    /// or winner state going active keeps the scores.
    /// </summary>
    void SetGameState(ServerState newstate)
    {
		if (m_eGameState == newstate)
			return;

		Debug.Log(string.Format("SetGameState {0} -> {1}", m_eGameState, newstate));

		if (m_eGameState == ServerState.k_EServerWaitingForPlayers && newstate == ServerState.k_EServerActive)
        {
            ResetScores();
            ResetTrees();
        }

		m_ulStateTransitionTime = Time.unscaledTime;

		m_eGameState = newstate;
    }


    /*
    ==================
    ReceiveNetworkData

    Receive network data coming from clients
    ==================
    */
    public void ReceiveNetworkData()
    {
        //
        // UDP style Read all of the messages from our clients
        //
        uint pcubMsgSize;
        // Drains every queued packet this frame. A failed read stops draining until the next
        // Update, and a packet shorter than four bytes is skipped because it cannot hold the
        // message type.
        while ( SteamGameServerNetworking.IsP2PPacketAvailable( out pcubMsgSize ) )
        {
            // Alloc space for the message, and read it in
			byte[] bytes = new byte[pcubMsgSize];

            uint pcubMsgSize2;
            CSteamID steamIDRemote;
            if ( !SteamGameServerNetworking.ReadP2PPacket( bytes, pcubMsgSize, out pcubMsgSize2, out steamIDRemote ) )
                break;

            if ( pcubMsgSize2 < 4 )
            {
                Debug.LogWarning("Got garbage on server socket, too short");
                continue;
            }

			// The first four bytes are the message type as an Int32 in the machine's byte order.
			var eMsg = (EMessage)System.BitConverter.ToInt32(bytes, 0);

            // Handle the message
			switch (eMsg)
            {
		        // Any sender, even one that has not authenticated, gets the server's SteamID,
		        // secure flag and name, sent reliably.
		        case EMessage.k_EMsgClientInitiateConnection:
                    {
                        // Respond to this message with a connection response (successful)
                        var msgResp = new MsgServerSendInfo_t();
                        msgResp.SetSteamIDServer(SteamGameServer.GetSteamID().m_SteamID);
                        msgResp.SetSecure(SteamGameServer.BSecure());
                        msgResp.SetServerName(m_sServerName);
                        var bytesToSend = msgResp.ToBytes();
                        SteamGameServerNetworking.SendP2PPacket( steamIDRemote, bytesToSend, (uint)bytesToSend.Length, EP2PSend.k_EP2PSendReliable );

                        break;
                    }

                case EMessage.k_EMsgClientBeginAuthentication:
                    {
                        var msg = BaseMsgServer.ReadMessage<MsgClientBeginAuthentication_t>(bytes);
                        OnClientBeginAuthentication( steamIDRemote, msg.GetTokenPtr() );
                        break;
                    }

                case EMessage.k_EMsgClientSendLocalUpdate:
                    {
                        // Verify that we received this message from a player listed and authenticated to this server
		                bool bFoundClient = false;
						// An update is accepted only from the SteamID in slot i, and only if it
						// names position i. For example, the player in slot 1 sending position 0
						// is logged and dropped, so a client cannot drive the other player.
						for (int i = 0; i < MAX_PLAYERS; ++i)
                        {
							if (clientData[i].m_SteamIDUser == steamIDRemote)
                            {
                                bFoundClient = true;
                                var msg = BaseMsgServer.ReadMessage<MsgClientSendLocalUpdate_t>(bytes);
                                if (msg.GetShipPosition() == i)
                                {
                                    OnReceiveClientUpdateData(msg);
                                }
                                else
                                {
                                    Debug.LogWarning("Got a client data update for a position that does not belong to the sender");
                                }
                                break;
                            }
                        }

                        if ( bFoundClient == false )
                        {
							Debug.LogWarning("Got a client data update, but couldn't find a matching client");
                        }

                        break;
                    }

                // Pings from any sender are answered unreliably.
                case EMessage.k_EMsgClientPing:
                    {
                        var msg = new MsgServerPingResponse_t();
                        var bytesToSend = msg.ToBytes();
                        SteamGameServerNetworking.SendP2PPacket( steamIDRemote, bytesToSend, (uint)bytesToSend.Length, EP2PSend.k_EP2PSendUnreliable );
                        break;
                    }

                case EMessage.k_EMsgClientLeavingServer:
                    {
                        bool found = false;
                        // At each slot index the authenticated slot is checked before the pending
                        // one. An authenticated leaver is removed, while a pending one is reported
                        // to Steam as disconnected and its slot is cleared.
                        for (int i = 0; i < MAX_PLAYERS; ++i)
                        {
                            if ( clientData[i].m_SteamIDUser == steamIDRemote )
                            {
                                found = true;
                                RemovePlayerFromServer( i );
                                break;
                            }

                            if ( pendingClientData[i].m_SteamIDUser == steamIDRemote )
                            {
								SteamGameServer.SendUserDisconnect(pendingClientData[i].m_SteamIDUser);
                                pendingClientData[i].Clear();
                                break;
                            }
                        }
                        if ( found == false )
                        {
							Debug.LogWarning("Got a client leaving server msg, but couldn't find a matching client");
                        }

                        break;
                    }

                default:
					Debug.LogWarning( string.Format("Invalid message {0}", eMsg) );
                    break;
            }
        }
}

    // Update is called once per frame
    void Update()
    {
		// Callbacks run first so auth results and connection changes apply before this frame's
		// packets are read. The world broadcast at the end reflects any removals and state changes
		// made above.
		GameServer.RunCallbacks();
		ReceiveNetworkData();
		SendUpdatedServerDetailsToSteam();


        // See if any of out current connections have been silent for too long
        int numClients = 0;
		for (int i = 0; i < MAX_PLAYERS; ++i)
		{
            if ( !clientData[i].m_bActive )
                continue;


            // Only admission and client updates refresh m_ulTickCountLastData, so a client must
            // keep sending updates. For example, last data at 10.0 s with the time now 15.2 s
            // gives 5.2 > 5, and the player is removed.
            if ( (Time.unscaledTime - clientData[i].m_ulTickCountLastData) > SERVER_TIMEOUT_SECONDS )
            {
	            Debug.LogWarning("Timing out player connection\n");
                RemovePlayerFromServer( i );
            } else {
				numClients ++;
            }
        }

		// Counts only clients that survived this frame's timeout check.
		m_uPlayerCount = numClients;

        switch (m_eGameState)
        {
            case ServerState.k_EServerWaitingForPlayers:
				// Once the delay has passed, any active client starts the round. The loop may call
				// SetGameState once for each active client, but every call after the first does
				// nothing because the state already matches.
				if (Time.unscaledTime - m_ulStateTransitionTime >= SECONDS_BETWEEN_ROUNDS)
				{
					for (int i = 0; i < MAX_PLAYERS; ++i)
					{
						if (clientData[i].m_bActive)
						{
							Debug.Log("Server going active after waiting for players\n");
							SetGameState(ServerState.k_EServerActive);
						}
					}
				}
                break;

            // Draw and winner both return to active after the same delay.
            case ServerState.k_EServerDraw:
                if (Time.unscaledTime - m_ulStateTransitionTime >= SECONDS_BETWEEN_ROUNDS)
                {
                    SetGameState(ServerState.k_EServerActive);
                }
                break;

            case ServerState.k_EServerActive:
            {

            }
            break;

            case ServerState.k_EServerWinner:
                if (Time.unscaledTime - m_ulStateTransitionTime >= SECONDS_BETWEEN_ROUNDS)
                {
                    SetGameState(ServerState.k_EServerActive);
                }
                break;

            case ServerState.k_EServerExiting:
                {

                }
                break;
        }
        // Runs in every state, limited by the send-rate check inside.
        SendUpdateDataToAllClients();
    }

    /*
	-----------------------------------
	-----------------------------------
	Steam Callbacks
	-----------------------------------
	-----------------------------------
	*/


	void OnValidateAuthTicketResponse( ValidateAuthTicketResponse_t response )
    {
	    // Matches the response to an active pending slot by SteamID and completes that slot as a
	    // success or a failure; a response for a user with no active pending slot is ignored.
	    if ( response.m_eAuthSessionResponse == EAuthSessionResponse.k_EAuthSessionResponseOK )
        {
            // see if we were pending, and if so activate this player
			for (int i = 0; i < MAX_PLAYERS; ++i)
			{
				if (pendingClientData[i].m_bActive == false)
					continue;


				if (pendingClientData[i].m_SteamIDUser == response.m_SteamID)
                {
					Debug.Log("Auth completed for a client\n");
					OnAuthCompleted(true, i);
					return;
				}
            }
        }
        else
        {
            // see if we were pending, and if so reject this player
            for (int i = 0; i < MAX_PLAYERS; ++i)
            {
                if ( pendingClientData[i].m_bActive == false )
                    continue;

				if (pendingClientData[i].m_SteamIDUser == response.m_SteamID)
                {
					Debug.Log("Auth failed for a client\n");
					OnAuthCompleted(false, i);
					return;
				}
            }
        }
    }


    /// <summary>
    /// Logs whether Steam reports the server as secure, and logs the server's SteamID.
    /// </summary>
    void OnPolicyResponse( GSPolicyResponse_t param )
    {
        if ( SteamGameServer.BSecure() )
        {
			Debug.Log( @"SpaceWarServer is VAC Secure!" );
        }
        else
		    Debug.Log( @"SpaceWarServer is not VAC Secure!\n");

        Debug.Log( string.Format( "Game server SteamID: {0}\n", SteamGameServer.GetSteamID().m_SteamID) );
    }


	//-----------------------------------------------------------------------------
	// Purpose: Called when the connection to the Steam servers fails
	//-----------------------------------------------------------------------------
	void OnSteamServerConnectFailure( SteamServerConnectFailure_t param)
    {
		m_bConnectedToSteam = false;
        Debug.Log("TimbermanServer failed to connect to Steam\n");
    }


	void OnSteamServersDisconnected( SteamServersDisconnected_t param )
    {
        m_bConnectedToSteam = false;
        Debug.Log("TimbermanServer got logged out of Steam\n");
    }


    /// <summary>
    /// Server details are pushed to Steam as soon as the connection succeeds instead of waiting for
    /// the next Update.
    /// </summary>
    void OnSteamServersConnected ( SteamServersConnected_t param )
    {
        Debug.Log("TimbermanServer connected to Steam successfully\n");
        m_bConnectedToSteam = true;

        // log on is not finished until OnPolicyResponse() is called
        SendUpdatedServerDetailsToSteam();
    }


    void ResetTrees()
    {
    }


    void SendUpdateDataToAllClients()
    {
        // With a limit of 1/60 s, about 16.7 ms, a game running at 144 fps (frames about 6.9 ms
        // apart) sends roughly every third frame, while at 30 fps it sends every frame.
        if ( (Time.unscaledTime - m_ulLastServerUpdateTick) < 1.0f/SERVER_UPDATE_SEND_RATE)
            return;

		m_ulLastServerUpdateTick = Time.unscaledTime;

        // One serialised message is built, and the same bytes go to every active client.
        var msg = new MsgServerUpdateWorld_t();
        var bytes = msg.ToBytes();

        for(int i = 0; i < MAX_PLAYERS; ++i)
		{
            if (!clientData[i].m_bActive)
                continue;

            BSendDataToClient( i, bytes );
		}
	}


    /// <summary>
    /// Called every frame and on connecting to Steam. The server name is rebuilt from the local
    /// player's name as "&lt;name&gt;'s game", or is "Timberman!" when there is no
    /// MultiplayerManager; this replaces any value set in m_sServerName. Clients that initiate a
    /// connection receive the same name.
    /// </summary>
    void SendUpdatedServerDetailsToSteam()
    {
		if (!multiplayerManager)
			multiplayerManager = this.GetComponent<MultiplayerManager>();

		m_sServerName = multiplayerManager ? string.Format("{0}'s game", multiplayerManager.GetLocalPlayerName()) : "Timberman!";

        SteamGameServer.SetMaxPlayerCount(MAX_PLAYERS);
        SteamGameServer.SetPasswordProtected(false);
        SteamGameServer.SetServerName(this.m_sServerName);
        SteamGameServer.SetBotPlayerCount(0);
        SteamGameServer.SetMapName("Treephobolis");

        for( int i=0; i < MAX_PLAYERS; ++i )
        {
			if( clientData[i].m_bActive == false )
				continue;

            // Each active player's persona name and score are reported to Steam.
            SteamGameServer.BUpdateUserData( clientData[i].m_SteamIDUser, clientData[i].PersonaName, playerScores[i] );
        }

        SteamGameServer.SetGameData( "deathmatch" );

        SteamGameServer.SetKeyValue("speed", "10");
        SteamGameServer.SetKeyValue("teamplay", "0");
    }


	//-----------------------------------------------------------------------------
	// Purpose: Received update data from a client, pass it on to the multiplayer manager
	//-----------------------------------------------------------------------------
	void OnReceiveClientUpdateData(MsgClientSendLocalUpdate_t msg)
    {
		// ReceiveNetworkData has already checked this position against the sender's slot.
		// Refreshing the last-data time here is what keeps an active client from timing out in
		// Update.
		var position = msg.GetShipPosition();

        if (clientData[position].m_bActive)
        {
            // update the data
            clientData[position].m_ulTickCountLastData = Time.unscaledTime;

			if (!multiplayerManager)
				multiplayerManager = this.GetComponent<MultiplayerManager>();

			if (multiplayerManager)
			{
                multiplayerManager.OnNetworkClientUpdate(msg);
            }
        }
    }
}
