// Stand-in for the Steam client and back end (Steamworks.NET API), so the game's scripts run without
// Steam. This file: ids, handles, enums and the callback structs.
using System;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        // Bit layout: account id (low 32 bits), instance (20 bits), account type (4 bits), universe (8 bits).
        internal const uint TypeIndividual = 1, TypeAnonGameServer = 4, TypeChat = 7;
        internal const uint UniversePublic = 1;
        internal const uint InstanceDesktop = 1, InstanceLobbyFlag = 0x40000;

        public static CSteamID Nil = new CSteamID();

        public ulong m_SteamID;

        public CSteamID(ulong steamID)
        {
            m_SteamID = steamID;
        }

        internal static CSteamID Make(uint accountID, uint instance, uint accountType)
        {
            return new CSteamID(((ulong)UniversePublic << 56) | ((ulong)(accountType & 0xF) << 52)
                | ((ulong)(instance & 0xFFFFF) << 32) | accountID);
        }

        internal uint Instance { get { return (uint)(m_SteamID >> 32) & 0xFFFFF; } }
        internal uint AccountType { get { return (uint)(m_SteamID >> 52) & 0xF; } }
        internal uint Universe { get { return (uint)(m_SteamID >> 56); } }

        public AccountID_t GetAccountID()
        {
            return new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF));
        }

        /// <summary>
        /// Only individual ids have their account id checked here; Steamworks.NET's IsValid also
        /// rejects an individual id whose instance is out of range, and has its own checks for clan
        /// and game-server ids.
        /// </summary>
        public bool IsValid()
        {
            if (AccountType == 0 || AccountType > 10 || Universe == 0 || Universe > 4)
                return false;
            if (AccountType == TypeIndividual)
                return GetAccountID().m_AccountID != 0;
            return true;
        }

        public bool IsLobby()
        {
            return AccountType == TypeChat && (Instance & InstanceLobbyFlag) != 0;
        }

        public static explicit operator CSteamID(ulong value) { return new CSteamID(value); }
        public static explicit operator ulong(CSteamID id) { return id.m_SteamID; }
        public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
        public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
        public bool Equals(CSteamID other) { return m_SteamID == other.m_SteamID; }
        public override bool Equals(object obj) { return obj is CSteamID && ((CSteamID)obj).m_SteamID == m_SteamID; }
        public override int GetHashCode() { return m_SteamID.GetHashCode(); }
        public override string ToString() { return m_SteamID.ToString(); }
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint value) { m_AccountID = value; }
        public override string ToString() { return m_AccountID.ToString(); }
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() { return m_AppId.ToString(); }
    }

    public struct CGameID
    {
        public ulong m_GameID;
        public CGameID(AppId_t appId) { m_GameID = appId.m_AppId; }
        public override string ToString() { return m_GameID.ToString(); }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
        public override string ToString() { return m_SteamAPICall.ToString(); }
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
        public override string ToString() { return m_SteamLeaderboard.ToString(); }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
        public override string ToString() { return m_SteamLeaderboardEntries.ToString(); }
    }

    public struct HAuthTicket
    {
        public uint m_HAuthTicket;
        public HAuthTicket(uint value) { m_HAuthTicket = value; }
        public override string ToString() { return m_HAuthTicket.ToString(); }
    }

    /// <summary>
    /// Values here run in sequence from 1, so after k_EResultNoConnection they differ from
    /// Steamworks.NET, where k_EResultAccessDenied is 15, k_EResultTimeout 16 and
    /// k_EResultLimitExceeded 25, among many more results.
    /// </summary>
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail,
        k_EResultNoConnection,
        k_EResultAccessDenied,
        k_EResultTimeout,
        k_EResultLimitExceeded,
    }

    /// <summary>
    /// Steamworks.NET also has k_ELobbyTypePrivate (0) and k_ELobbyTypeInvisible (3), which this
    /// stub lacks.
    /// </summary>
    public enum ELobbyType
    {
        k_ELobbyTypeFriendsOnly = 1,
        k_ELobbyTypePublic = 2,
    }

    /// <summary>
    /// k_EChatRoomEnterResponseFull is 3 here, but in Steamworks.NET 3 is
    /// k_EChatRoomEnterResponseNotAllowed and Full is 4, so a numeric value means different things
    /// in the two.
    /// </summary>
    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2,
        k_EChatRoomEnterResponseFull = 3,
    }

    [Flags]
    public enum EChatMemberStateChange
    {
        k_EChatMemberStateChangeEntered = 0x1,
        k_EChatMemberStateChangeLeft = 0x2,
        k_EChatMemberStateChangeDisconnected = 0x4,
        k_EChatMemberStateChangeKicked = 0x8,
    }

    public enum EP2PSend
    {
        k_EP2PSendUnreliable = 0,
        k_EP2PSendReliable = 2,
    }

    /// <summary>
    /// k_EAuthSessionResponseAuthTicketCanceled is 1 here but 6 in Steamworks.NET, where 1 is
    /// k_EAuthSessionResponseUserNotConnectedToSteam.
    /// </summary>
    public enum EAuthSessionResponse
    {
        k_EAuthSessionResponseOK = 0,
        k_EAuthSessionResponseAuthTicketCanceled = 1,
    }

    public enum EBeginAuthSessionResult
    {
        k_EBeginAuthSessionResultOK = 0,
        k_EBeginAuthSessionResultInvalidTicket = 1,
        k_EBeginAuthSessionResultDuplicateRequest = 2,
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest = 1,
        k_ELeaderboardUploadScoreMethodForceUpdate = 2,
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal = 0,
        k_ELeaderboardDataRequestGlobalAroundUser = 1,
        k_ELeaderboardDataRequestFriends = 2,
    }

    public enum EServerMode
    {
        eServerModeInvalid = 0,
        eServerModeNoAuthentication = 1,
        eServerModeAuthentication = 2,
        eServerModeAuthenticationAndSecure = 3,
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
        public int m_cDetails;
    }

    // Callback structs. The k_iCallback numbers are the stand-in's own, one per struct.

    public struct SteamServersConnected_t { public const int k_iCallback = 1; }
    public struct SteamServerConnectFailure_t { public const int k_iCallback = 2; public EResult m_eResult; }
    public struct SteamServersDisconnected_t { public const int k_iCallback = 3; public EResult m_eResult; }
    public struct ValidateAuthTicketResponse_t { public const int k_iCallback = 4; public CSteamID m_SteamID; public EAuthSessionResponse m_eAuthSessionResponse; public CSteamID m_OwnerSteamID; }
    public struct GSPolicyResponse_t { public const int k_iCallback = 5; public byte m_bSecure; }
    public struct GameOverlayActivated_t { public const int k_iCallback = 6; public byte m_bActive; }
    public struct GameLobbyJoinRequested_t { public const int k_iCallback = 7; public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }

    public struct FavoritesListChanged_t
    {
        public const int k_iCallback = 8;
        public uint m_nIP, m_nQueryPort, m_nConnPort, m_nAppID, m_nFlags;
        public bool m_bAdd;
        public AccountID_t m_unAccountId;
    }

    public struct LobbyInvite_t { public const int k_iCallback = 9; public ulong m_ulSteamIDUser, m_ulSteamIDLobby, m_ulGameID; }
    public struct LobbyEnter_t { public const int k_iCallback = 10; public ulong m_ulSteamIDLobby; public uint m_rgfChatPermissions; public bool m_bLocked; public uint m_EChatRoomEnterResponse; }
    public struct LobbyDataUpdate_t { public const int k_iCallback = 11; public ulong m_ulSteamIDLobby, m_ulSteamIDMember; public byte m_bSuccess; }
    public struct LobbyChatUpdate_t { public const int k_iCallback = 12; public ulong m_ulSteamIDLobby, m_ulSteamIDUserChanged, m_ulSteamIDMakingChange; public uint m_rgfChatMemberStateChange; }
    public struct LobbyChatMsg_t { public const int k_iCallback = 13; public ulong m_ulSteamIDLobby, m_ulSteamIDUser; public byte m_eChatEntryType; public uint m_iChatID; }
    public struct LobbyGameCreated_t { public const int k_iCallback = 14; public ulong m_ulSteamIDLobby, m_ulSteamIDGameServer; public uint m_unIP; public ushort m_usPort; }
    public struct LobbyMatchList_t { public const int k_iCallback = 15; public uint m_nLobbiesMatching; }
    public struct LobbyKicked_t { public const int k_iCallback = 16; public ulong m_ulSteamIDLobby, m_ulSteamIDAdmin; public byte m_bKickedDueToDisconnect; }
    public struct LobbyCreated_t { public const int k_iCallback = 17; public EResult m_eResult; public ulong m_ulSteamIDLobby; }
    public struct FavoritesListAccountsUpdated_t { public const int k_iCallback = 18; public EResult m_eResult; }

    public struct SocketStatusCallback_t { public const int k_iCallback = 19; public uint m_hSocket, m_hListenSocket; public CSteamID m_steamIDRemote; public int m_eSNetSocketState; }
    public struct P2PSessionRequest_t { public const int k_iCallback = 20; public CSteamID m_steamIDRemote; }
    public struct P2PSessionConnectFail_t { public const int k_iCallback = 21; public CSteamID m_steamIDRemote; public byte m_eP2PSessionError; }

    public struct UserStatsReceived_t { public const int k_iCallback = 22; public ulong m_nGameID; public EResult m_eResult; public CSteamID m_steamIDUser; }
    public struct UserStatsStored_t { public const int k_iCallback = 23; public ulong m_nGameID; public EResult m_eResult; }
    public struct UserAchievementStored_t { public const int k_iCallback = 24; public ulong m_nGameID; public string m_rgchAchievementName; public uint m_nCurProgress, m_nMaxProgress; }
    public struct LeaderboardFindResult_t { public const int k_iCallback = 25; public SteamLeaderboard_t m_hSteamLeaderboard; public byte m_bLeaderboardFound; }
    public struct LeaderboardScoresDownloaded_t { public const int k_iCallback = 26; public SteamLeaderboard_t m_hSteamLeaderboard; public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries; public int m_cEntryCount; }
    public struct LeaderboardScoreUploaded_t { public const int k_iCallback = 27; public byte m_bSuccess; public SteamLeaderboard_t m_hSteamLeaderboard; public int m_nScore; public byte m_bScoreChanged; public int m_nGlobalRankNew, m_nGlobalRankPrevious; }
    public struct GlobalStatsReceived_t { public const int k_iCallback = 28; public ulong m_nGameID; public EResult m_eResult; }
}
