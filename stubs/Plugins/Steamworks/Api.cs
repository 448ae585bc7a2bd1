// Stand-in for the Steam client and back end (Steamworks.NET API), so the game's scripts run without
// Steam. This file: the static Steam* interfaces the scripts call, for the local user and the game
// server, over the in-process back end (Backend.cs).
using System;
using System.Collections.Generic;
using System.IO;

namespace Steamworks
{
    public static class SteamAPI
    {
        /// <summary>
        /// Always true here, since the local user is created on first use; Steamworks returns false
        /// when the Steam client is not running.
        /// </summary>
        public static bool Init()
        {
            return SteamBackend.Local != null;
        }

        /// <summary>The client goes away: the local user leaves its lobbies and the client queue is dropped.</summary>
        public static void Shutdown()
        {
            SteamState s = SteamBackend.S;
            foreach (SteamLobby lobby in s.lobbies.ToArray())
                SteamBackend.LeaveLobby(s.local, lobby.id);
            s.queues[SteamDispatch.Client].Clear();
        }

        public static void RunCallbacks()
        {
            SteamDispatch.Run(SteamDispatch.Client);
        }
    }

    public static class GameServer
    {
        public static void RunCallbacks()
        {
            SteamDispatch.Run(SteamDispatch.Server);
        }

        public static void Shutdown()
        {
            SteamBackend.S.server = null;
            SteamBackend.S.queues[SteamDispatch.Server].Clear();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return SteamBackend.Local.id;
        }

        /// <summary>
        /// No GetAuthSessionTicketResponse_t callback is posted here, unlike Steamworks, which
        /// posts one when the ticket is ready.
        /// </summary>
        public static HAuthTicket GetAuthSessionTicket(byte[] pTicket, int cbMaxTicket, out uint pcbTicket)
        {
            return new HAuthTicket(SteamBackend.MakeTicket(SteamBackend.Local, pTicket, cbMaxTicket, out pcbTicket));
        }

        public static void CancelAuthTicket(HAuthTicket hAuthTicket)
        {
            SteamBackend.CancelTicket(hAuthTicket.m_HAuthTicket);
        }

        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            return SteamBackend.BeginAuth(SteamBackend.Local, pAuthTicket, cbAuthTicket, steamID);
        }

        public static void EndAuthSession(CSteamID steamID)
        {
            SteamBackend.Local.authSessions.Remove(steamID.m_SteamID);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return SteamBackend.Local.name;
        }

        /// <summary>The name of any user the back end knows; "" for others.</summary>
        public static string GetFriendPersonaName(CSteamID steamIDFriend)
        {
            SteamUserRecord user = SteamBackend.FindUser(steamIDFriend);
            return user == null ? "" : user.name;
        }

        /// <summary>
        /// Never returns -1 or posts AvatarImageLoaded_t, as Steam does while an avatar is still
        /// loading; unknown users give 0.
        /// </summary>
        public static int GetMediumFriendAvatar(CSteamID steamIDFriend)
        {
            return SteamBackend.AvatarHandle(steamIDFriend);
        }

        /// <summary>Opens and, with no user to keep it open, closes the overlay.</summary>
        public static void ActivateGameOverlay(string pchDialog)
        {
            // pchDialog is ignored and no dialog opens, unlike Steam, which shows the named
            // overlay page.
            GameOverlayActivated_t overlay = new GameOverlayActivated_t();
            overlay.m_bActive = 1;
            SteamDispatch.Post(SteamDispatch.Client, overlay);
            overlay.m_bActive = 0;
            SteamDispatch.Post(SteamDispatch.Client, overlay);
        }

        public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby)
        {
            // No invite is sent for the lobby; Steam's dialog lets the user invite friends to it.
            ActivateGameOverlay("LobbyInvite");
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return new AppId_t(SteamBackend.AppId);
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return SteamBackend.AvatarImage(iImage, pubDest, nDestBufferSize);
        }
    }

    public static class SteamMatchmaking
    {
        public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
        {
            ulong call = SteamBackend.NewCall();
            SteamLobby lobby = SteamBackend.CreateLobby(SteamBackend.Local, eLobbyType, cMaxMembers);
            LobbyCreated_t created = new LobbyCreated_t();
            created.m_eResult = EResult.k_EResultOK;
            created.m_ulSteamIDLobby = lobby.id.m_SteamID;
            SteamDispatch.Post(SteamDispatch.Client, created, call);
            SteamDispatch.Post(SteamDispatch.Client, Enter(lobby.id, EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess));
            return new SteamAPICall_t(call);
        }

        private static LobbyEnter_t Enter(CSteamID lobby, EChatRoomEnterResponse response)
        {
            LobbyEnter_t enter = new LobbyEnter_t();
            enter.m_ulSteamIDLobby = lobby.m_SteamID;
            enter.m_EChatRoomEnterResponse = (uint)response;
            return enter;
        }

        /// <summary>Filters apply to the next RequestLobbyList only.</summary>
        public static void AddRequestLobbyListNearValueFilter(string pchKeyToMatch, int nValueToBeCloseTo)
        {
            // A second call replaces the first here; Steam keeps every filter added before
            // RequestLobbyList.
            SteamBackend.S.nearKey = pchKeyToMatch;
            SteamBackend.S.nearValue = nValueToBeCloseTo;
        }

        public static SteamAPICall_t RequestLobbyList()
        {
            SteamState s = SteamBackend.S;
            ulong call = SteamBackend.NewCall();
            s.lobbyList = SteamBackend.ListLobbies(s.local, s.nearKey, s.nearValue);
            s.nearKey = null;
            LobbyMatchList_t list = new LobbyMatchList_t();
            list.m_nLobbiesMatching = (uint)s.lobbyList.Count;
            SteamDispatch.Post(SteamDispatch.Client, list, call);
            return new SteamAPICall_t(call);
        }

        public static CSteamID GetLobbyByIndex(int iLobby)
        {
            List<CSteamID> list = SteamBackend.S.lobbyList;
            return iLobby >= 0 && iLobby < list.Count ? list[iLobby] : CSteamID.Nil;
        }

        /// <summary>LobbyEnter_t comes both as the call's result and as a callback.</summary>
        public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
        {
            ulong call = SteamBackend.NewCall();
            LobbyEnter_t enter = Enter(steamIDLobby, SteamBackend.JoinLobby(SteamBackend.Local, steamIDLobby));
            SteamDispatch.Post(SteamDispatch.Client, enter, call);
            SteamDispatch.Post(SteamDispatch.Client, enter);
            return new SteamAPICall_t(call);
        }

        public static void LeaveLobby(CSteamID steamIDLobby)
        {
            SteamBackend.LeaveLobby(SteamBackend.Local, steamIDLobby);
        }

        public static CSteamID GetLobbyOwner(CSteamID steamIDLobby)
        {
            // Answers for any existing lobby; Steam answers only for lobbies the local user is in
            // and gives Nil otherwise.
            SteamLobby lobby = SteamBackend.FindLobby(steamIDLobby);
            return lobby == null ? CSteamID.Nil : lobby.owner;
        }

        public static int GetNumLobbyMembers(CSteamID steamIDLobby)
        {
            // Counts the members of any lobby; Steam gives 0 unless the local user is in it.
            SteamLobby lobby = SteamBackend.FindLobby(steamIDLobby);
            return lobby == null ? 0 : lobby.members.Count;
        }

        public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember)
        {
            SteamLobby lobby = SteamBackend.FindLobby(steamIDLobby);
            return lobby == null || iMember < 0 || iMember >= lobby.members.Count ? CSteamID.Nil : lobby.members[iMember];
        }

        public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
        {
            return SteamBackend.GetLobbyData(steamIDLobby, pchKey);
        }

        public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            return SteamBackend.SetLobbyData(SteamBackend.Local, steamIDLobby, pchKey, pchValue);
        }

        public static string GetLobbyMemberData(CSteamID steamIDLobby, CSteamID steamIDUser, string pchKey)
        {
            return SteamBackend.GetLobbyMemberData(steamIDLobby, steamIDUser, pchKey);
        }

        public static void SetLobbyMemberData(CSteamID steamIDLobby, string pchKey, string pchValue)
        {
            SteamBackend.SetLobbyMemberData(SteamBackend.Local, steamIDLobby, pchKey, pchValue);
        }
    }

    public static class SteamNetworking
    {
        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            // eP2PSendType is ignored: every packet arrives whole and in order, without Steam's
            // size limits or the loss that unreliable sends allow.
            return SteamBackend.Send(SteamBackend.Local, steamIDRemote, pubData, cubData, nChannel);
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            return SteamBackend.Available(SteamBackend.Local, out pcubMsgSize, nChannel);
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            return SteamBackend.Read(SteamBackend.Local, pubDest, cubDest, out pcubMsgSize, out psteamIDRemote, nChannel);
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            SteamBackend.Local.sessions.Add(steamIDRemote.m_SteamID);
            return true;
        }

        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return SteamBackend.CloseSession(SteamBackend.Local, steamIDRemote);
        }
    }

    public static class SteamGameServerNetworking
    {
        private static SteamNode Node
        {
            get { SteamServerRecord server = SteamBackend.S.server; return server != null && server.loggedOn ? server : null; }
        }

        public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0)
        {
            return SteamBackend.Send(Node, steamIDRemote, pubData, cubData, nChannel);
        }

        public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0)
        {
            return SteamBackend.Available(Node, out pcubMsgSize, nChannel);
        }

        public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0)
        {
            return SteamBackend.Read(Node, pubDest, cubDest, out pcubMsgSize, out psteamIDRemote, nChannel);
        }

        public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote)
        {
            SteamNode node = Node;
            if (node == null)
                return false;
            node.sessions.Add(steamIDRemote.m_SteamID);
            return true;
        }

        public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote)
        {
            return SteamBackend.CloseSession(Node, steamIDRemote);
        }
    }

    public static class SteamGameServer
    {
        private static SteamServerRecord Server { get { return SteamBackend.S.server; } }

        public static bool InitGameServer(uint unIP, ushort usGamePort, ushort usQueryPort, uint eServerMode, AppId_t nGameAppId, string pchVersionString)
        {
            if (eServerMode < (uint)EServerMode.eServerModeNoAuthentication || eServerMode > (uint)EServerMode.eServerModeAuthenticationAndSecure)
                return false;
            if (Server == null)
            {
                SteamBackend.S.server = new SteamServerRecord();
                Server.queue = SteamDispatch.Server;
            }
            Server.ip = unIP;
            Server.port = usGamePort;
            Server.queryPort = usQueryPort;
            Server.mode = (EServerMode)eServerMode;
            Server.version = pchVersionString;
            return true;
        }

        public static void SetModDir(string pszModDir) { if (Server != null) Server.modDir = pszModDir; }
        public static void SetProduct(string pszProduct) { if (Server != null) Server.product = pszProduct; }
        public static void SetGameDescription(string pszGameDescription) { if (Server != null) Server.description = pszGameDescription; }
        public static void EnableHeartbeats(bool bActive) { if (Server != null) Server.heartbeats = bActive; }
        public static void SetMaxPlayerCount(int cPlayersMax) { if (Server != null) Server.maxPlayers = cPlayersMax; }
        public static void SetPasswordProtected(bool bPasswordProtected) { if (Server != null) Server.passwordProtected = bPasswordProtected; }
        public static void SetServerName(string pszServerName) { if (Server != null) Server.name = pszServerName; }
        public static void SetBotPlayerCount(int cBotplayers) { if (Server != null) Server.botPlayers = cBotplayers; }
        public static void SetMapName(string pszMapName) { if (Server != null) Server.map = pszMapName; }
        public static void SetGameData(string pchGameData) { if (Server != null) Server.gameData = pchGameData; }

        public static void SetKeyValue(string pKey, string pValue)
        {
            if (Server != null && pKey != null)
                Server.keyValues[pKey] = pValue ?? "";
        }

        public static bool BUpdateUserData(CSteamID steamIDUser, string pchPlayerName, uint uScore)
        {
            if (Server == null)
                return false;
            Server.users[steamIDUser.m_SteamID] = new KeyValuePair<string, uint>(pchPlayerName, uScore);
            return true;
        }

        /// <summary>Gives the server a game-server Steam ID; posts SteamServersConnected_t and GSPolicyResponse_t.</summary>
        public static void LogOnAnonymous()
        {
            if (Server == null)
                return;
            if (Server.id == CSteamID.Nil)
                Server.id = CSteamID.Make(SteamBackend.S.nextServer++, 0, CSteamID.TypeAnonGameServer);
            Server.loggedOn = true;
            SteamDispatch.Post(SteamDispatch.Server, new SteamServersConnected_t());
            GSPolicyResponse_t policy = new GSPolicyResponse_t();
            policy.m_bSecure = (byte)(BSecure() ? 1 : 0);
            SteamDispatch.Post(SteamDispatch.Server, policy);
        }

        public static void LogOff()
        {
            if (Server == null || !Server.loggedOn)
                return;
            Server.loggedOn = false;
            SteamServersDisconnected_t disconnected = new SteamServersDisconnected_t();
            disconnected.m_eResult = EResult.k_EResultOK;
            SteamDispatch.Post(SteamDispatch.Server, disconnected);
        }

        public static CSteamID GetSteamID()
        {
            return Server == null ? CSteamID.Nil : Server.id;
        }

        public static bool BSecure()
        {
            return Server != null && Server.loggedOn && Server.mode == EServerMode.eServerModeAuthenticationAndSecure;
        }

        public static EBeginAuthSessionResult BeginAuthSession(byte[] pAuthTicket, int cbAuthTicket, CSteamID steamID)
        {
            return SteamBackend.BeginAuth(Server, pAuthTicket, cbAuthTicket, steamID);
        }

        /// <summary>The user has left the server: its auth session and user data go.</summary>
        public static void EndAuthSession(CSteamID steamID)
        {
            if (Server == null)
                return;
            Server.authSessions.Remove(steamID.m_SteamID);
            Server.users.Remove(steamID.m_SteamID);
        }

        public static void SendUserDisconnect(CSteamID steamIDUser)
        {
            EndAuthSession(steamIDUser);
        }
    }

    public static class SteamUserStats
    {
        private static ulong GameID { get { return SteamBackend.AppId; } }

        /// <summary>Posts UserStatsReceived_t; the stats can be read from its delivery on.</summary>
        public static bool RequestCurrentStats()
        {
            SteamState s = SteamBackend.S;
            UserStatsReceived_t received = new UserStatsReceived_t();
            received.m_nGameID = GameID;
            received.m_eResult = EResult.k_EResultOK;
            received.m_steamIDUser = s.local.id;
            SteamDispatch.Post(SteamDispatch.Client, received, 0, () =>
            {
                s.statsReceived = true;
                s.statCache = new Dictionary<string, double>(s.local.stats);
                s.achCache = new Dictionary<string, bool>(s.local.achievements);
            });
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            double value;
            bool ok = ReadStat(pchName, out value);
            pData = (int)value;
            return ok;
        }

        public static bool GetStat(string pchName, out float pData)
        {
            double value;
            bool ok = ReadStat(pchName, out value);
            pData = (float)value;
            return ok;
        }

        /// <summary>False before the current stats were received; after that a stat never set reads 0.</summary>
        private static bool ReadStat(string name, out double value)
        {
            value = 0;
            // Any name counts as a stat here; Steamworks returns false for a name the app does not
            // define.
            bool ok = SteamBackend.S.statsReceived && name != null;
            if (ok)
                SteamBackend.S.statCache.TryGetValue(name, out value);
            return ok;
        }

        public static bool SetStat(string pchName, int nData)
        {
            return SetStat(pchName, (double)nData);
        }

        public static bool SetStat(string pchName, float fData)
        {
            return SetStat(pchName, (double)fData);
        }

        private static bool SetStat(string name, double value)
        {
            if (!SteamBackend.S.statsReceived || name == null)
                return false;
            SteamBackend.S.statCache[name] = value;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            // Any name counts as an achievement here; Steamworks returns false for a name the app
            // does not define.
            if (!SteamBackend.S.statsReceived || pchName == null)
                return false;
            SteamBackend.S.achCache.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamBackend.S.statsReceived || pchName == null)
                return false;
            SteamBackend.S.achCache[pchName] = true;
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            if (!SteamBackend.S.statsReceived || pchName == null)
                return false;
            SteamBackend.S.achCache[pchName] = false;
            return true;
        }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            if (!SteamBackend.S.statsReceived || pchName == null)
                return false;
            UserAchievementStored_t stored = new UserAchievementStored_t();
            stored.m_nGameID = GameID;
            stored.m_rgchAchievementName = pchName;
            stored.m_nCurProgress = nCurProgress;
            stored.m_nMaxProgress = nMaxProgress;
            SteamDispatch.Post(SteamDispatch.Client, stored);
            return true;
        }

        /// <summary>Writes the changed stats and achievements to the back end; posts UserStatsStored_t.</summary>
        public static bool StoreStats()
        {
            SteamState s = SteamBackend.S;
            if (!s.statsReceived)
                return false;
            s.local.stats = new Dictionary<string, double>(s.statCache);
            s.local.achievements = new Dictionary<string, bool>(s.achCache);
            UserStatsStored_t stored = new UserStatsStored_t();
            stored.m_nGameID = GameID;
            stored.m_eResult = EResult.k_EResultOK;
            // Only UserStatsStored_t is posted; Steam also posts UserAchievementStored_t for
            // achievements newly unlocked.
            SteamDispatch.Post(SteamDispatch.Client, stored);
            return true;
        }

        public static SteamAPICall_t RequestGlobalStats(int nHistoryDays)
        {
            ulong call = SteamBackend.NewCall();
            GlobalStatsReceived_t received = new GlobalStatsReceived_t();
            received.m_nGameID = GameID;
            received.m_eResult = EResult.k_EResultOK;
            SteamDispatch.Post(SteamDispatch.Client, received, call, () => SteamBackend.S.globalReceived = true);
            return new SteamAPICall_t(call);
        }

        /// <summary>The sum of the stat over all users' stored stats.</summary>
        public static bool GetGlobalStat(string pchStatName, out long pData)
        {
            double sum;
            bool ok = GetGlobalStat(pchStatName, out sum);
            pData = (long)Math.Round(sum);
            return ok;
        }

        public static bool GetGlobalStat(string pchStatName, out double pData)
        {
            bool ok = SteamBackend.S.globalReceived && pchStatName != null;
            pData = ok ? SteamBackend.SumStat(pchStatName) : 0;
            return ok;
        }

        /// <summary>Every board asked for exists: it is created on its first find.</summary>
        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            ulong call = SteamBackend.NewCall();
            LeaderboardFindResult_t found = new LeaderboardFindResult_t();
            // Reports every board as found; Steam's FindLeaderboard reports a missing board as not
            // found and creates none.
            found.m_hSteamLeaderboard = new SteamLeaderboard_t(SteamBackend.Board(pchLeaderboardName, true).handle);
            found.m_bLeaderboardFound = 1;
            SteamDispatch.Post(SteamDispatch.Client, found, call);
            return new SteamAPICall_t(call);
        }

        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            ulong call = SteamBackend.NewCall();
            LeaderboardScoreUploaded_t uploaded = SteamBackend.Upload(SteamBackend.Board(hSteamLeaderboard), SteamBackend.Local.id,
                eLeaderboardUploadScoreMethod, nScore, pScoreDetails, cScoreDetailsCount);
            uploaded.m_hSteamLeaderboard = hSteamLeaderboard;
            SteamDispatch.Post(SteamDispatch.Client, uploaded, call);
            return new SteamAPICall_t(call);
        }

        /// <summary>Global: ranks nRangeStart..nRangeEnd; GlobalAroundUser: those offsets from the user's rank; Friends: all.</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            SteamState s = SteamBackend.S;
            ulong call = SteamBackend.NewCall();
            List<KeyValuePair<LeaderboardEntry_t, int[]>> entries = new List<KeyValuePair<LeaderboardEntry_t, int[]>>();
            SteamBoard board = SteamBackend.Board(hSteamLeaderboard);
            if (board != null)
            {
                List<SteamBoardEntry> ranked = SteamBackend.Ranked(board);
                int first = nRangeStart, last = nRangeEnd;
                // Friends gets every entry here; Steam returns only the local user's friends.
                if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends)
                {
                    first = 1;
                    last = ranked.Count;
                }
                else if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser)
                {
                    int rank = SteamBackend.Rank(board, s.local.id);
                    first = rank == 0 ? 1 : rank + nRangeStart;
                    last = rank == 0 ? 0 : rank + nRangeEnd;
                }
                for (int rank = Math.Max(1, first); rank <= Math.Min(last, ranked.Count); rank++)
                {
                    LeaderboardEntry_t entry = new LeaderboardEntry_t();
                    entry.m_steamIDUser = ranked[rank - 1].user;
                    entry.m_nGlobalRank = rank;
                    entry.m_nScore = ranked[rank - 1].score;
                    entry.m_cDetails = ranked[rank - 1].details.Length;
                    entries.Add(new KeyValuePair<LeaderboardEntry_t, int[]>(entry, ranked[rank - 1].details));
                }
            }
            ulong handle = s.nextEntries++;
            s.downloads[handle] = entries;
            LeaderboardScoresDownloaded_t downloaded = new LeaderboardScoresDownloaded_t();
            downloaded.m_hSteamLeaderboard = hSteamLeaderboard;
            downloaded.m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle);
            downloaded.m_cEntryCount = entries.Count;
            SteamDispatch.Post(SteamDispatch.Client, downloaded, call);
            return new SteamAPICall_t(call);
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            List<KeyValuePair<LeaderboardEntry_t, int[]>> entries;
            pLeaderboardEntry = new LeaderboardEntry_t();
            if (!SteamBackend.S.downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries)
                || index < 0 || index >= entries.Count)
                return false;
            pLeaderboardEntry = entries[index].Key;
            if (pDetails != null)
                Array.Copy(entries[index].Value, pDetails, Math.Max(0, Math.Min(Math.Min(cDetailsMax, pDetails.Length), entries[index].Value.Length)));
            return true;
        }
    }

    /// <summary>Cloud files, kept as real files in STEAM_CLOUD_DIR (default ~/.steam-standin/remote).</summary>
    public static class SteamRemoteStorage
    {
        private static string PathOf(string pchFile)
        {
            if (string.IsNullOrEmpty(pchFile) || Path.IsPathRooted(pchFile) || pchFile.Contains(".."))
                return null;
            string dir = System.Environment.GetEnvironmentVariable("STEAM_CLOUD_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".steam-standin", "remote");
            return Path.Combine(dir, pchFile);
        }

        public static bool FileExists(string pchFile)
        {
            string path = PathOf(pchFile);
            return path != null && File.Exists(path);
        }

        public static int GetFileSize(string pchFile)
        {
            return FileExists(pchFile) ? (int)new FileInfo(PathOf(pchFile)).Length : 0;
        }

        public static int FileRead(string pchFile, byte[] pvData, int cubDataToRead)
        {
            if (!FileExists(pchFile) || pvData == null)
                return 0;
            byte[] data = File.ReadAllBytes(PathOf(pchFile));
            int count = Math.Max(0, Math.Min(Math.Min(data.Length, cubDataToRead), pvData.Length));
            Array.Copy(data, pvData, count);
            return count;
        }

        public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
        {
            string path = PathOf(pchFile);
            if (path == null || pvData == null || cubData < 0 || cubData > pvData.Length)
                return false;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                byte[] data = new byte[cubData];
                Array.Copy(pvData, data, cubData);
                File.WriteAllBytes(path, data);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public static bool FileDelete(string pchFile)
        {
            if (!FileExists(pchFile))
                return false;
            File.Delete(PathOf(pchFile));
            return true;
        }
    }
}
