/*
 * Wraps Steamworks matchmaking and peer-to-peer networking for one local user: creating, finding,
 * joining and leaving lobbies, reading and writing lobby data, building member avatars and sending
 * packets. The constructor registers every Steam callback only when SteamManager is already
 * initialized, and the lobby request methods bind their call handles to those registrations.
 * m_Lobby is the shared state: it is set when a lobby is entered or created, cleared on leave or
 * failed entry, and used by every overload that omits a lobby id. Most handlers log when
 * Platform.Current.AllowDebug is on and then forward the event to the receiver set through
 * SetReceiver.
 */
using System;
using UnityEngine;
using TouchScript;
using Steamworks;

public class SteamNetwork
{
    private CGameID m_GameID;
    /// <summary>
    /// Current lobby, or CSteamID.Nil when there is none; written only by OnLobbyEnter,
    /// OnLobbyCreated and LeaveLobby.
    /// </summary>
    private CSteamID m_Lobby;

    /// <summary>
    /// Each field holds one Steam callback registration made in CreateCallbacks; keeping the object
    /// referenced keeps its handler registered.
    /// </summary>
    protected Callback<FavoritesListChanged_t> m_FavoritesListChanged;
    protected Callback<LobbyInvite_t> m_LobbyInvite;
    protected Callback<LobbyEnter_t> m_LobbyEnter;
    protected Callback<LobbyDataUpdate_t> m_LobbyDataUpdate;
    protected Callback<LobbyChatUpdate_t> m_LobbyChatUpdate;
    protected Callback<LobbyChatMsg_t> m_LobbyChatMsg;
    protected Callback<LobbyGameCreated_t> m_LobbyGameCreated;
    protected Callback<LobbyKicked_t> m_LobbyKicked;
    protected Callback<FavoritesListAccountsUpdated_t> m_FavoritesListAccountsUpdated;
    protected Callback<GameLobbyJoinRequested_t> m_GameLobbyJoinRequested;

    /// <summary>
    /// Call results deliver the outcome of one specific API call, tied to that call through Set in
    /// RequestLobbyList, CreateLobby and JoinLobby.
    /// </summary>
    protected CallResult<LobbyEnter_t> OnLobbyEnterCallResult;
    protected CallResult<LobbyMatchList_t> OnLobbyMatchListCallResult;
    protected CallResult<LobbyCreated_t> OnLobbyCreatedCallResult;

    // Networking
    protected Callback<P2PSessionRequest_t> m_P2PSessionRequest;
    protected Callback<P2PSessionConnectFail_t> m_P2PSessionConnectFail;
    protected Callback<SocketStatusCallback_t> m_SocketStatusCallback_t;

    private CSteamID steamIDRemote = CSteamID.Nil;

    /// <summary>
    /// Optional listener; each forwarding handler checks it for null, so events that arrive before
    /// SetReceiver are at most logged.
    /// </summary>
    private INetworkReceiver m_NetworkReceiver;

    /// <summary>
    /// If Steam is not initialized here, no callbacks are created and the call-result fields stay
    /// null, so the lobby request methods depend on Steam being up before this object is built.
    /// </summary>
    public SteamNetwork()
    {
        if (SteamManager.Initialized)
        {
            CreateCallbacks();
        }
    }

    public CSteamID SteamIDRemote { get { return steamIDRemote; } }
    public CSteamID Lobby { get { return m_Lobby; } }
    /// <summary>
    /// CSteamID.Nil has id 0, so this is false before any lobby is entered, after LeaveLobby and
    /// after a failed entry.
    /// </summary>
    public bool IsLobbyExist { get { return m_Lobby.m_SteamID != 0; } }
    /// <summary>
    /// Compares the owner Steam reports for m_Lobby with the local user's id.
    /// </summary>
    public bool IamLobbyOwner { get { return SteamMatchmaking.GetLobbyOwner(m_Lobby) == SteamUser.GetSteamID(); } }
    public CSteamID LobbyOwner { get { return SteamMatchmaking.GetLobbyOwner(m_Lobby); } }

    /// <summary>
    /// Returns false for a zero lobby or member id or a non-lobby id; otherwise scans the members
    /// in order, e.g. with 2 members it checks index 0, then 1, and stops at the first match.
    /// </summary>
    public bool IsMemberOfLobby(CSteamID lobby, CSteamID member)
    {
        if (lobby.m_SteamID == 0 || !lobby.IsLobby() || member.m_SteamID == 0)
            return false;
        bool rez = false;
        for (int i = 0; i < SteamMatchmaking.GetNumLobbyMembers(lobby); i++)
        {
            if (SteamMatchmaking.GetLobbyMemberByIndex(lobby, i) == member)
            {
                rez = true;
                break;
            }
        }

        return rez;
    }    

    /// <summary>
    /// Replaces any earlier receiver; passing null stops all forwarding.
    /// </summary>
    public void SetReceiver(INetworkReceiver networkReceiver)
    {
        m_NetworkReceiver = networkReceiver;
    }

    // Lobby
    public void RequestLobbyList()
    {
        // Steam applies filters added beforehand, such as AddRequestLobbyListNearValueFilter, to
        // this request; the result arrives in OnLobbyMatchList.
        SteamAPICall_t handle = SteamMatchmaking.RequestLobbyList();
        OnLobbyMatchListCallResult.Set(handle);
    }

    /// <summary>
    /// Must run before RequestLobbyList to take effect; lobbies are sorted by how close their value
    /// for the key is to value.
    /// </summary>
    public void AddRequestLobbyListNearValueFilter(string pchKeyToMatch, int value)
    {
        SteamMatchmaking.AddRequestLobbyListNearValueFilter(pchKeyToMatch, value);
    }

    public void CreateLobby(ELobbyType lobbyType)
    {
        // The second argument limits the lobby to 2 members; the new lobby id is stored when
        // OnLobbyCreated runs.
        SteamAPICall_t handle = SteamMatchmaking.CreateLobby(lobbyType, 2);
        OnLobbyCreatedCallResult.Set(handle);
    }

    public void JoinLobby(CSteamID lobby)
    {
        // The bound result handler OnLobbyEnterResult does nothing, so m_Lobby is updated by the
        // OnLobbyEnter callback instead.
        SteamAPICall_t handle = SteamMatchmaking.JoinLobby(lobby);
        OnLobbyEnterCallResult.Set(handle);
    }

    /// <summary>
    /// Uses the stored m_Lobby, so it needs an id set earlier by OnLobbyEnter or OnLobbyCreated.
    /// </summary>
    public void JoinLobby()
    {
        JoinLobby(m_Lobby);
    }

    public void LeaveLobby()
    {
        SteamMatchmaking.LeaveLobby(m_Lobby);
        // Clearing the id makes IsLobbyExist false and makes later P2P session requests fail the
        // membership check.
        m_Lobby = CSteamID.Nil;
    }

    public void InviteFriendToLobby()
    {
        // Opens the Steam overlay's invite dialog targeting the current lobby.
        SteamFriends.ActivateGameOverlayInviteDialog(m_Lobby);
    }

    public CSteamID GetLobbyByIndex(int index)
    {
        // index refers to the list delivered by the latest OnLobbyMatchList, from 0 to
        // m_nLobbiesMatching minus 1.
        return SteamMatchmaking.GetLobbyByIndex(index);
    }

    public void SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
    {
        SteamMatchmaking.SetLobbyData(steamIDLobby, pchKey, pchValue);
    }

    /// <summary>
    /// This and the other overloads without a lobby argument forward m_Lobby to the full version.
    /// </summary>
    public void SetLobbyData(string pchKey, string pchValue)
    {
        SetLobbyData(m_Lobby, pchKey, pchValue);
    }

    public string GetLobbyData(CSteamID steamIDLobby, string pchKey)
    {
        return SteamMatchmaking.GetLobbyData(steamIDLobby, pchKey);
    }

    public string GetLobbyData(string pchKey)
    {
        return GetLobbyData(m_Lobby, pchKey);
    }

    public void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
    {
        // Steam writes member data only for the local user in the given lobby.
        SteamMatchmaking.SetLobbyMemberData(steamIDLobby, pchKey, pchValue);
    }

    public void SetLobbyMemberData(string pchKey, string pchValue)
    {
        SetLobbyMemberData(m_Lobby, pchKey, pchValue);
    }

    public string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
    {
        return SteamMatchmaking.GetLobbyMemberData(steamIDLobby, steamIDUser, pchKey);
    }

    public string GetLobbyMemberData(CSteamID steamIDUser, string pchKey)
    {
        return GetLobbyMemberData(m_Lobby, steamIDUser, pchKey);
    }

    public int GetNumLobbyMembers()
    {
        return SteamMatchmaking.GetNumLobbyMembers(m_Lobby);
    }

    /// <summary>
    /// Builds a 64x64 RGBA texture from the member's medium Steam avatar: 4 bytes per pixel gives 4
    /// * 64 * 64 = 16384 bytes. Returns null for a null member, a handle of 0 or less, a failed
    /// copy or any exception.
    /// </summary>
    public Texture2D GetLobbyMemberAvatar(LobbyMember member)
    {
        if (member == null)
            return null;
        try
        {
            int avatarSize = 64;

            int handle = SteamFriends.GetMediumFriendAvatar(member.steamID);
            bool ret = false;
            Texture2D avatar = new Texture2D(avatarSize, avatarSize, TextureFormat.RGBA32, false);
            byte[] image = new byte[0];
            if (handle > 0)
            {
                int length = 4 * avatarSize * avatarSize;
                image = new byte[length];
                ret = SteamUtils.GetImageRGBA(handle, image, length);
            }

            if (ret)
            {
                avatar.LoadRawTextureData(image);
                avatar.Apply();
                return avatar;
            }
            else
            {
                // A texture that received no pixels is destroyed so a failed lookup leaves no
                // texture object behind.
                UnityEngine.Object.Destroy(avatar);
                return null;
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }

        return null;
    }

    // Networking
    public bool SendDataTo(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
    {
        // cubData is the number of bytes of pubData to send, and the peer must read on the same
        // nChannel to receive it.
        return SteamNetworking.SendP2PPacket(steamIDRemote, pubData, cubData, eP2PSendType, nChannel);
    }

    public bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
    {
        return SteamNetworking.AcceptP2PSessionWithUser(steamIDRemote);
    }

    public bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
    {
        return SteamNetworking.CloseP2PSessionWithUser(steamIDRemote);
    }

    private void CreateCallbacks()
    {
        // Called only from the constructor, once per instance; the handler methods below run when
        // Steam dispatches these events.
        m_GameID = new CGameID(SteamUtils.GetAppID());

        m_FavoritesListChanged = Callback<FavoritesListChanged_t>.Create(OnFavoritesListChanged);
        m_LobbyInvite = Callback<LobbyInvite_t>.Create(OnLobbyInvite);
        m_LobbyEnter = Callback<LobbyEnter_t>.Create(OnLobbyEnter);
        m_LobbyDataUpdate = Callback<LobbyDataUpdate_t>.Create(OnLobbyDataUpdate);
        m_LobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(OnLobbyChatUpdate);
        m_LobbyChatMsg = Callback<LobbyChatMsg_t>.Create(OnLobbyChatMsg);
        m_LobbyGameCreated = Callback<LobbyGameCreated_t>.Create(OnLobbyGameCreated);
        m_LobbyKicked = Callback<LobbyKicked_t>.Create(OnLobbyKicked);
        m_FavoritesListAccountsUpdated = Callback<FavoritesListAccountsUpdated_t>.Create(OnFavoritesListAccountsUpdated);
        m_GameLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(OnGameLobbyJoinRequested);
        OnLobbyEnterCallResult = CallResult<LobbyEnter_t>.Create(OnLobbyEnterResult);
        OnLobbyMatchListCallResult = CallResult<LobbyMatchList_t>.Create(OnLobbyMatchList);
        OnLobbyCreatedCallResult = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);

        m_P2PSessionRequest = Callback<P2PSessionRequest_t>.Create(OnP2PSessionRequest);
        m_P2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(OnP2PSessionConnectFail);
        m_SocketStatusCallback_t = Callback<SocketStatusCallback_t>.Create(OnSocketStatusCallback);
    }

    /// <summary>
    /// This handler and most below share one pattern: log the callback's fields when debug logging
    /// is on, then forward the struct to the receiver if one is set.
    /// </summary>
    private void OnFavoritesListChanged(FavoritesListChanged_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + FavoritesListChanged_t.k_iCallback + " - FavoritesListChanged] - " + pCallback.m_nIP + " -- " + pCallback.m_nQueryPort + " -- " + pCallback.m_nConnPort + " -- " + pCallback.m_nAppID + " -- " + pCallback.m_nFlags + " -- " + pCallback.m_bAdd + " -- " + pCallback.m_unAccountId);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnFavoritesListChanged(pCallback);
        }
    }

    private void OnLobbyInvite(LobbyInvite_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyInvite_t.k_iCallback + " - LobbyInvite] - " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulGameID);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyInvite(pCallback);
        }
    }

    private void OnLobbyEnter(LobbyEnter_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyEnter_t.k_iCallback + " - LobbyEnter] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_rgfChatPermissions + " -- " + pCallback.m_bLocked + " -- " + pCallback.m_EChatRoomEnterResponse);
        }
        // Если вошли успешно, то запоминаем дескриптор лобби
        if (pCallback.m_EChatRoomEnterResponse == (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
        {
            m_Lobby = (CSteamID)pCallback.m_ulSteamIDLobby;
        }
        else
        {
            // Any other response clears the lobby, so IsLobbyExist and the P2P membership check
            // see no lobby.
            m_Lobby = CSteamID.Nil;
        }
        if (m_NetworkReceiver != null)
        {
            // The raw response is also cast to the enum so the receiver can branch on it directly.
            m_NetworkReceiver.OnLobbyEnter(pCallback, (EChatRoomEnterResponse)pCallback.m_EChatRoomEnterResponse);
        }
    }

    private void OnLobbyEnterResult(LobbyEnter_t pCallback, bool bIOFailure)
    {
    }

    private void OnLobbyDataUpdate(LobbyDataUpdate_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyDataUpdate_t.k_iCallback + " - LobbyDataUpdate] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDMember + " -- " + pCallback.m_bSuccess);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyDataUpdate(pCallback);
        }
    }

    private void OnLobbyChatUpdate(LobbyChatUpdate_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyChatUpdate_t.k_iCallback + " - LobbyChatUpdate] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDUserChanged + " -- " + pCallback.m_ulSteamIDMakingChange + " -- " + pCallback.m_rgfChatMemberStateChange);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyChatUpdate(pCallback);
        }
    }

    private void OnLobbyChatMsg(LobbyChatMsg_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyChatMsg_t.k_iCallback + " - LobbyChatMsg] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDUser + " -- " + pCallback.m_eChatEntryType + " -- " + pCallback.m_iChatID);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyChatMsg(pCallback);
        }
    }

    private void OnLobbyGameCreated(LobbyGameCreated_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyGameCreated_t.k_iCallback + " - LobbyGameCreated] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDGameServer + " -- " + pCallback.m_unIP + " -- " + pCallback.m_usPort);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyGameCreated(pCallback);
        }
    }

    /// <summary>
    /// bIOFailure is passed on unchecked, so the receiver decides how to treat a failed request.
    /// </summary>
    private void OnLobbyMatchList(LobbyMatchList_t pCallback, bool bIOFailure)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyMatchList_t.k_iCallback + " - LobbyMatchList] - " + pCallback.m_nLobbiesMatching);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyMatchList(pCallback, bIOFailure);
        }
    }

    private void OnLobbyKicked(LobbyKicked_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyKicked_t.k_iCallback + " - LobbyKicked] - " + pCallback.m_ulSteamIDLobby + " -- " + pCallback.m_ulSteamIDAdmin + " -- " + pCallback.m_bKickedDueToDisconnect);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyKicked(pCallback);
        }
    }

    private void OnLobbyCreated(LobbyCreated_t pCallback, bool bIOFailure)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + LobbyCreated_t.k_iCallback + " - LobbyCreated] - " + pCallback.m_eResult + " -- " + pCallback.m_ulSteamIDLobby);
        }
        // The id is stored without checking m_eResult or bIOFailure; the receiver gets both to
        // judge the outcome.
        m_Lobby = (CSteamID)pCallback.m_ulSteamIDLobby;
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnLobbyCreated(pCallback, bIOFailure);
        }
    }

    private void OnFavoritesListAccountsUpdated(FavoritesListAccountsUpdated_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + FavoritesListAccountsUpdated_t.k_iCallback + " - FavoritesListAccountsUpdated] - " + pCallback.m_eResult);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnFavoritesListAccountsUpdated(pCallback);
        }
    }

    /// <summary>
    /// Raised when the user accepts a lobby invite or joins a friend's lobby through the overlay;
    /// joining is left to the receiver.
    /// </summary>
    private void OnGameLobbyJoinRequested(GameLobbyJoinRequested_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("User " + pCallback.m_steamIDFriend + " - invite you to lobby: " + pCallback.m_steamIDLobby);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnGameLobbyJoinRequested(pCallback);
        }
    }

    /// <summary>
    /// Accepts a session only from a member of the current lobby; any other request is dropped and
    /// never reaches the receiver. The second log line prints whether or not debug logging is on.
    /// </summary>
    private void OnP2PSessionRequest(P2PSessionRequest_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + P2PSessionRequest_t.k_iCallback + " - P2PSessionRequest] - " + pCallback.m_steamIDRemote);
        }
        Debug.Log(string.Format("OnP2PSessionRequest remote {0}", pCallback.m_steamIDRemote));
        if (IsMemberOfLobby(m_Lobby, pCallback.m_steamIDRemote))
        {
            SteamNetworking.AcceptP2PSessionWithUser(pCallback.m_steamIDRemote);
        }
    }

    private void OnP2PSessionConnectFail(P2PSessionConnectFail_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + P2PSessionConnectFail_t.k_iCallback + " - P2PSessionConnectFail] - " + pCallback.m_steamIDRemote + " -- " + pCallback.m_eP2PSessionError);
        }
        if (m_NetworkReceiver != null)
        {
            m_NetworkReceiver.OnP2PSessionConnectFail(pCallback);
        }
    }

    /// <summary>
    /// Only logs the socket state; nothing is forwarded to the receiver.
    /// </summary>
    private void OnSocketStatusCallback(SocketStatusCallback_t pCallback)
    {
        if (Platform.Current.AllowDebug)
        {
            Debug.Log("[" + SocketStatusCallback_t.k_iCallback + " - SocketStatusCallback] - " + pCallback.m_hSocket + " -- " + pCallback.m_hListenSocket + " -- " + pCallback.m_steamIDRemote + " -- " + pCallback.m_eSNetSocketState);
        }
    }
}
