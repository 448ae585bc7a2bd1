// Stand-in for the Steam client and back end (Steamworks.NET API), so the game's scripts run without
// Steam. This file is not part of Steamworks.NET: it is another Steam user on another machine, for
// tests and the example. A peer does the same back-end operations as the local user, so its actions
// post the same callbacks to the local user; it has no callback queue of its own.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Steamworks
{
    public class SteamPeer
    {
        private CSteamID m_SteamID;
        private string m_Name;
        private CSteamID m_Lobby;
        private List<uint> m_Tickets = new List<uint>();

        /// <summary>Registers a new user with the back end.</summary>
        public SteamPeer(string name)
        {
            m_Name = name;
            m_SteamID = SteamBackend.AddUser(name, CSteamID.Nil).id;
        }

        public CSteamID SteamID { get { return m_SteamID; } }
        public string Name { get { return m_Name; } }

        private SteamUserRecord User
        {
            get { return SteamBackend.FindUser(m_SteamID) ?? SteamBackend.AddUser(m_Name, m_SteamID); }
        }

        /// <summary>The lobby the peer is in, or Nil.</summary>
        public CSteamID Lobby
        {
            get
            {
                SteamLobby lobby = SteamBackend.FindLobby(m_Lobby);
                return lobby != null && lobby.members.Contains(m_SteamID) ? m_Lobby : CSteamID.Nil;
            }
        }

        /// <summary>Leaves the current lobby and creates one, owned by the peer.</summary>
        public CSteamID CreateLobby(ELobbyType type, int max)
        {
            LeaveLobby();
            m_Lobby = SteamBackend.CreateLobby(User, type, max).id;
            return m_Lobby;
        }

        /// <summary>Leaves the current lobby and joins this one; false when it does not exist or is full.</summary>
        public bool JoinLobby(CSteamID lobby)
        {
            if (lobby != CSteamID.Nil && Lobby == lobby)
                return true;
            LeaveLobby();
            if (SteamBackend.JoinLobby(User, lobby) != EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess)
                return false;
            m_Lobby = lobby;
            return true;
        }

        public void LeaveLobby()
        {
            if (m_Lobby != CSteamID.Nil)
                SteamBackend.LeaveLobby(User, m_Lobby);
            m_Lobby = CSteamID.Nil;
        }

        /// <summary>Owner only.</summary>
        public bool SetLobbyData(string key, string value)
        {
            return SteamBackend.SetLobbyData(User, m_Lobby, key, value);
        }

        public void SetLobbyMemberData(string key, string value)
        {
            SteamBackend.SetLobbyMemberData(User, m_Lobby, key, value);
        }

        public string GetLobbyData(string key)
        {
            return SteamBackend.GetLobbyData(m_Lobby, key);
        }

        public string GetLobbyMemberData(CSteamID member, string key)
        {
            return SteamBackend.GetLobbyMemberData(m_Lobby, member, key);
        }

        /// <summary>Sends to a user or to the game server's id (channel 0); false for an unknown receiver.</summary>
        public bool SendP2P(CSteamID to, byte[] data)
        {
            return data != null && SteamBackend.Send(User, to, data, (uint)data.Length, 0);
        }

        /// <summary>Takes the oldest packet sent to the peer, on any channel.</summary>
        public bool ReadP2P(out byte[] data, out CSteamID from)
        {
            SteamPacket packet = SteamBackend.Peek(User, -1);
            data = null;
            from = CSteamID.Nil;
            if (packet == null)
                return false;
            User.inbox.Remove(packet);
            data = packet.data;
            from = packet.from;
            return true;
        }

        /// <summary>A new auth ticket naming this peer.</summary>
        public byte[] GetAuthTicket()
        {
            byte[] buffer = new byte[1024];
            uint size;
            m_Tickets.Add(SteamBackend.MakeTicket(User, buffer, buffer.Length, out size));
            byte[] ticket = new byte[size];
            Array.Copy(buffer, ticket, size);
            return ticket;
        }

        /// <summary>Cancels every ticket the peer handed out; sessions that used one hear AuthTicketCanceled.</summary>
        public void CancelAuthTicket()
        {
            foreach (uint ticket in m_Tickets)
                SteamBackend.CancelTicket(ticket);
            m_Tickets.Clear();
        }

        /// <summary>Uploads a score (keep best) to the board, creating the board if needed.</summary>
        public void UploadScore(string board, int score)
        {
            SteamBackend.Upload(SteamBackend.Board(board, true), m_SteamID,
                ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, null, 0);
        }

        /// <summary>Sets and stores one of the peer's stats; global stats count it.</summary>
        public void SetStat(string name, double value)
        {
            User.stats[name] = value;
        }

        /// <summary>As if the local user accepted this peer's invite in the overlay: posts GameLobbyJoinRequested_t.</summary>
        public void RequestJoin(CSteamID lobby)
        {
            GameLobbyJoinRequested_t request = new GameLobbyJoinRequested_t();
            request.m_steamIDLobby = lobby;
            request.m_steamIDFriend = m_SteamID;
            SteamDispatch.Post(SteamDispatch.Client, request);
        }

        /// <summary>What the game server told Steam about itself, as a server browser sees it; null without a server.</summary>
        public static SteamServerDetails ServerDetails
        {
            get { return SteamBackend.S.server == null ? null : new SteamServerDetails(SteamBackend.S.server); }
        }
    }

    /// <summary>A read-only snapshot of the game server's details.</summary>
    public class SteamServerDetails
    {
        internal SteamServerDetails(SteamServerRecord server)
        {
            SteamID = server.id;
            LoggedOn = server.loggedOn;
            Secure = server.loggedOn && server.mode == EServerMode.eServerModeAuthenticationAndSecure;
            Mode = server.mode;
            Heartbeats = server.heartbeats;
            Port = server.port;
            QueryPort = server.queryPort;
            Version = server.version;
            ModDir = server.modDir;
            Product = server.product;
            GameDescription = server.description;
            Name = server.name;
            MapName = server.map;
            GameData = server.gameData;
            MaxPlayers = server.maxPlayers;
            BotPlayers = server.botPlayers;
            PasswordProtected = server.passwordProtected;
            KeyValues = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(server.keyValues));
            Dictionary<CSteamID, KeyValuePair<string, uint>> users = new Dictionary<CSteamID, KeyValuePair<string, uint>>();
            foreach (KeyValuePair<ulong, KeyValuePair<string, uint>> pair in server.users)
                users[new CSteamID(pair.Key)] = pair.Value;
            Users = new ReadOnlyDictionary<CSteamID, KeyValuePair<string, uint>>(users);
        }

        public CSteamID SteamID { get; private set; }
        public bool LoggedOn { get; private set; }
        public bool Secure { get; private set; }
        public EServerMode Mode { get; private set; }
        public bool Heartbeats { get; private set; }
        public ushort Port { get; private set; }
        public ushort QueryPort { get; private set; }
        public string Version { get; private set; }
        public string ModDir { get; private set; }
        public string Product { get; private set; }
        public string GameDescription { get; private set; }
        public string Name { get; private set; }
        public string MapName { get; private set; }
        public string GameData { get; private set; }
        public int MaxPlayers { get; private set; }
        public int BotPlayers { get; private set; }
        public bool PasswordProtected { get; private set; }
        public IDictionary<string, string> KeyValues { get; private set; }
        /// <summary>Player name and score per user, from BUpdateUserData.</summary>
        public IDictionary<CSteamID, KeyValuePair<string, uint>> Users { get; private set; }
    }
}
