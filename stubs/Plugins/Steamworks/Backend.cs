// Stand-in for the Steam client and back end (Steamworks.NET API), so the game's scripts run without
// Steam. This file: the in-process back end (users, lobbies, P2P queues, auth tickets, stats,
// leaderboards, the game server). All of it hangs off one static field of a non-generic class, so
// the host's reset of the assembly's statics starts a fresh back end.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    /// <summary>Anything with a Steam ID that can receive P2P packets and validate auth tickets.</summary>
    internal class SteamNode
    {
        public CSteamID id;
        public int queue = SteamDispatch.None;
        public List<SteamPacket> inbox = new List<SteamPacket>();
        public HashSet<ulong> sessions = new HashSet<ulong>();
        public Dictionary<ulong, uint> authSessions = new Dictionary<ulong, uint>();
    }

    internal class SteamPacket
    {
        public CSteamID from;
        public byte[] data;
        public int channel;
    }

    internal class SteamUserRecord : SteamNode
    {
        public string name;
        public Dictionary<string, double> stats = new Dictionary<string, double>();
        public Dictionary<string, bool> achievements = new Dictionary<string, bool>();
    }

    internal class SteamLobby
    {
        public CSteamID id, owner;
        public ELobbyType type;
        public int max;
        public List<CSteamID> members = new List<CSteamID>();
        public Dictionary<string, string> data = new Dictionary<string, string>();
        public Dictionary<ulong, Dictionary<string, string>> memberData = new Dictionary<ulong, Dictionary<string, string>>();
    }

    internal class SteamBoardEntry
    {
        public CSteamID user;
        public int score;
        public int[] details;
        public long seq;
    }

    internal class SteamBoard
    {
        public ulong handle;
        public List<SteamBoardEntry> entries = new List<SteamBoardEntry>();
    }

    internal class SteamServerRecord : SteamNode
    {
        public bool loggedOn, heartbeats, passwordProtected;
        public EServerMode mode;
        public uint ip;
        public ushort port, queryPort;
        public string version, modDir, product, description, name, map, gameData;
        public int maxPlayers, botPlayers;
        public Dictionary<string, string> keyValues = new Dictionary<string, string>();
        public Dictionary<ulong, KeyValuePair<string, uint>> users = new Dictionary<ulong, KeyValuePair<string, uint>>();
    }

    internal class SteamState
    {
        public Queue<SteamPending>[] queues = { new Queue<SteamPending>(), new Queue<SteamPending>() };
        public Dictionary<Type, List<ISteamCallbackSink>> callbacks = new Dictionary<Type, List<ISteamCallbackSink>>();
        public Dictionary<ulong, ISteamCallResultSink> callResults = new Dictionary<ulong, ISteamCallResultSink>();
        public ulong nextCall = 1, nextEntries = 1, nextBoard = 1;
        public uint nextAccount = 2000, nextLobby = 1, nextServer = 1, nextTicket = 1;
        public long nextSeq = 1;

        public SteamUserRecord local;
        public Dictionary<ulong, SteamUserRecord> users = new Dictionary<ulong, SteamUserRecord>();
        public List<ulong> images = new List<ulong>();
        public List<SteamLobby> lobbies = new List<SteamLobby>();
        public List<CSteamID> lobbyList = new List<CSteamID>();
        public string nearKey;
        public int nearValue;
        public Dictionary<uint, KeyValuePair<CSteamID, bool>> tickets = new Dictionary<uint, KeyValuePair<CSteamID, bool>>();

        public bool statsReceived, globalReceived;
        public Dictionary<string, double> statCache = new Dictionary<string, double>();
        public Dictionary<string, bool> achCache = new Dictionary<string, bool>();
        public Dictionary<string, SteamBoard> boards = new Dictionary<string, SteamBoard>();
        public Dictionary<ulong, List<KeyValuePair<LeaderboardEntry_t, int[]>>> downloads = new Dictionary<ulong, List<KeyValuePair<LeaderboardEntry_t, int[]>>>();

        public SteamServerRecord server;
    }

    internal static class SteamBackend
    {
        public const uint AppId = 398710; // the app id the game's server registers with
        private const int TicketSize = 16;

        private static SteamState s_State;

        public static SteamState S
        {
            get
            {
                if (s_State == null)
                {
                    s_State = new SteamState();
                    CreateLocalUser();
                }
                return s_State;
            }
        }

        public static SteamUserRecord Local { get { return S.local; } }

        /// <summary>The local user from the settings STEAM_USER_ID (a 64-bit id or an account id) and STEAM_USER_NAME.</summary>
        private static void CreateLocalUser()
        {
            CSteamID id = CSteamID.Make(1000, CSteamID.InstanceDesktop, CSteamID.TypeIndividual);
            ulong value;
            string setting = System.Environment.GetEnvironmentVariable("STEAM_USER_ID");
            if (!string.IsNullOrEmpty(setting) && ulong.TryParse(setting.Trim(), out value) && value != 0)
                id = value <= uint.MaxValue ? CSteamID.Make((uint)value, CSteamID.InstanceDesktop, CSteamID.TypeIndividual) : new CSteamID(value);
            string name = System.Environment.GetEnvironmentVariable("STEAM_USER_NAME");
            s_State.local = AddUser(string.IsNullOrEmpty(name) ? "Player" : name, id);
            s_State.local.queue = SteamDispatch.Client;
        }

        public static ulong NewCall()
        {
            return S.nextCall++;
        }

        public static SteamUserRecord AddUser(string name, CSteamID id)
        {
            SteamState s = S;
            while (id == CSteamID.Nil || s.users.ContainsKey(id.m_SteamID))
                id = CSteamID.Make(s.nextAccount++, CSteamID.InstanceDesktop, CSteamID.TypeIndividual);
            SteamUserRecord user = new SteamUserRecord();
            user.id = id;
            user.name = name;
            s.users[id.m_SteamID] = user;
            return user;
        }

        public static SteamUserRecord FindUser(CSteamID id)
        {
            SteamUserRecord user;
            return S.users.TryGetValue(id.m_SteamID, out user) ? user : null;
        }

        public static SteamNode FindNode(CSteamID id)
        {
            SteamNode node = FindUser(id);
            SteamServerRecord server = S.server;
            if (node == null && server != null && server.loggedOn && server.id == id)
                node = server;
            return node;
        }

        // ---- P2P ----

        public static bool Send(SteamNode from, CSteamID to, byte[] data, uint size, int channel)
        {
            SteamNode receiver = FindNode(to);
            if (from == null || receiver == null || data == null)
                return false;
            SteamPacket packet = new SteamPacket();
            packet.from = from.id;
            packet.channel = channel;
            packet.data = new byte[Math.Min((int)size, data.Length)];
            Array.Copy(data, packet.data, packet.data.Length);
            // The packet is queued whether or not the receiver ever accepts the session; Steam
            // drops packets from a session that goes unaccepted.
            receiver.inbox.Add(packet);
            from.sessions.Add(to.m_SteamID);
            if (receiver.sessions.Add(from.id.m_SteamID))
            {
                P2PSessionRequest_t request = new P2PSessionRequest_t();
                request.m_steamIDRemote = from.id;
                SteamDispatch.Post(receiver.queue, request);
            }
            return true;
        }

        public static SteamPacket Peek(SteamNode node, int channel)
        {
            if (node == null)
                return null;
            foreach (SteamPacket packet in node.inbox)
            {
                if (channel < 0 || packet.channel == channel)
                    return packet;
            }
            return null;
        }

        public static bool Available(SteamNode node, out uint size, int channel)
        {
            SteamPacket packet = Peek(node, channel);
            size = packet == null ? 0 : (uint)packet.data.Length;
            return packet != null;
        }

        public static bool Read(SteamNode node, byte[] dest, uint cubDest, out uint size, out CSteamID from, int channel)
        {
            SteamPacket packet = Peek(node, channel);
            size = 0;
            from = CSteamID.Nil;
            if (packet == null)
                return false;
            node.inbox.Remove(packet);
            size = (uint)packet.data.Length;
            from = packet.from;
            if (dest != null)
                Array.Copy(packet.data, dest, Math.Min(Math.Min(packet.data.Length, (int)cubDest), dest.Length));
            return true;
        }

        public static bool CloseSession(SteamNode node, CSteamID remote)
        {
            return node != null && node.sessions.Remove(remote.m_SteamID);
        }

        // ---- Lobbies ----

        public static SteamLobby FindLobby(CSteamID id)
        {
            return S.lobbies.Find(l => l.id == id);
        }

        private static void PostToLocalMember(SteamLobby lobby, object data)
        {
            if (lobby.members.Contains(Local.id))
                SteamDispatch.Post(SteamDispatch.Client, data);
        }

        public static void PostDataUpdate(SteamLobby lobby, CSteamID member)
        {
            LobbyDataUpdate_t update = new LobbyDataUpdate_t();
            update.m_ulSteamIDLobby = lobby.id.m_SteamID;
            update.m_ulSteamIDMember = member.m_SteamID;
            update.m_bSuccess = 1;
            PostToLocalMember(lobby, update);
        }

        private static void PostChatUpdate(SteamLobby lobby, CSteamID user, EChatMemberStateChange change)
        {
            LobbyChatUpdate_t update = new LobbyChatUpdate_t();
            update.m_ulSteamIDLobby = lobby.id.m_SteamID;
            update.m_ulSteamIDUserChanged = user.m_SteamID;
            update.m_ulSteamIDMakingChange = user.m_SteamID;
            update.m_rgfChatMemberStateChange = (uint)change;
            if (user != Local.id)
                PostToLocalMember(lobby, update);
        }

        public static SteamLobby CreateLobby(SteamUserRecord user, ELobbyType type, int max)
        {
            SteamLobby lobby = new SteamLobby();
            lobby.id = CSteamID.Make(S.nextLobby++, CSteamID.InstanceLobbyFlag, CSteamID.TypeChat);
            lobby.type = type;
            lobby.max = Math.Max(1, max);
            lobby.owner = user.id;
            lobby.members.Add(user.id);
            S.lobbies.Add(lobby);
            return lobby;
        }

        public static EChatRoomEnterResponse JoinLobby(SteamUserRecord user, CSteamID id)
        {
            SteamLobby lobby = FindLobby(id);
            // The lobby type is not checked, so a private lobby can be joined by its id; Steam
            // admits only invited users to one.
            if (lobby == null)
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
            if (lobby.members.Contains(user.id))
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
            if (lobby.members.Count >= lobby.max)
                return EChatRoomEnterResponse.k_EChatRoomEnterResponseFull;
            lobby.members.Add(user.id);
            PostChatUpdate(lobby, user.id, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
            return EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess;
        }

        public static void LeaveLobby(SteamUserRecord user, CSteamID id)
        {
            SteamLobby lobby = FindLobby(id);
            if (lobby == null || !lobby.members.Remove(user.id))
                return;
            lobby.memberData.Remove(user.id.m_SteamID);
            if (lobby.members.Count == 0)
            {
                S.lobbies.Remove(lobby);
                return;
            }
            PostChatUpdate(lobby, user.id, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
            if (lobby.owner == user.id)
            {
                lobby.owner = lobby.members[0];
                PostDataUpdate(lobby, lobby.id);
            }
        }

        public static bool SetLobbyData(SteamUserRecord user, CSteamID id, string key, string value)
        {
            SteamLobby lobby = FindLobby(id);
            if (lobby == null || lobby.owner != user.id || key == null)
                return false;
            lobby.data[key] = value ?? "";
            PostDataUpdate(lobby, lobby.id);
            return true;
        }

        public static void SetLobbyMemberData(SteamUserRecord user, CSteamID id, string key, string value)
        {
            SteamLobby lobby = FindLobby(id);
            if (lobby == null || !lobby.members.Contains(user.id) || key == null)
                return;
            Dictionary<string, string> data;
            if (!lobby.memberData.TryGetValue(user.id.m_SteamID, out data))
                lobby.memberData[user.id.m_SteamID] = data = new Dictionary<string, string>();
            data[key] = value ?? "";
            PostDataUpdate(lobby, user.id);
        }

        public static string GetLobbyData(CSteamID id, string key)
        {
            SteamLobby lobby = FindLobby(id);
            string value;
            return lobby != null && key != null && lobby.data.TryGetValue(key, out value) ? value : "";
        }

        public static string GetLobbyMemberData(CSteamID id, CSteamID member, string key)
        {
            SteamLobby lobby = FindLobby(id);
            Dictionary<string, string> data;
            string value;
            if (lobby == null || key == null || !lobby.memberData.TryGetValue(member.m_SteamID, out data))
                return "";
            return data.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>Public lobbies that are not full and that the user is not in, nearest to the filter first.</summary>
        public static List<CSteamID> ListLobbies(SteamUserRecord user, string nearKey, int nearValue)
        {
            List<SteamLobby> found = S.lobbies.FindAll(l => l.type == ELobbyType.k_ELobbyTypePublic
                && l.members.Count < l.max && !l.members.Contains(user.id));
            List<KeyValuePair<long, SteamLobby>> keyed = new List<KeyValuePair<long, SteamLobby>>();
            foreach (SteamLobby lobby in found)
            {
                long distance = 0;
                int value;
                if (nearKey != null)
                    distance = int.TryParse(GetLobbyData(lobby.id, nearKey), out value) ? Math.Abs((long)value - nearValue) : long.MaxValue;
                keyed.Add(new KeyValuePair<long, SteamLobby>(distance, lobby));
            }
            List<CSteamID> result = new List<CSteamID>();
            foreach (KeyValuePair<long, SteamLobby> pair in StableSort(keyed))
                result.Add(pair.Value.id);
            return result;
        }

        private static List<KeyValuePair<long, SteamLobby>> StableSort(List<KeyValuePair<long, SteamLobby>> list)
        {
            List<KeyValuePair<long, SteamLobby>> sorted = new List<KeyValuePair<long, SteamLobby>>();
            foreach (KeyValuePair<long, SteamLobby> pair in list)
            {
                int i = sorted.Count;
                while (i > 0 && sorted[i - 1].Key > pair.Key)
                    i--;
                sorted.Insert(i, pair);
            }
            return sorted;
        }

        // ---- Auth tickets: 'S','T','K','T', the user's id (8 bytes), the ticket number (4 bytes) ----

        public static uint MakeTicket(SteamUserRecord user, byte[] buffer, int max, out uint size)
        {
            size = 0;
            if (buffer == null || max < TicketSize || buffer.Length < TicketSize)
                return 0;
            uint number = S.nextTicket++;
            buffer[0] = (byte)'S'; buffer[1] = (byte)'T'; buffer[2] = (byte)'K'; buffer[3] = (byte)'T';
            Array.Copy(BitConverter.GetBytes(user.id.m_SteamID), 0, buffer, 4, 8);
            Array.Copy(BitConverter.GetBytes(number), 0, buffer, 12, 4);
            S.tickets[number] = new KeyValuePair<CSteamID, bool>(user.id, false);
            size = TicketSize;
            return number;
        }

        public static EBeginAuthSessionResult BeginAuth(SteamNode validator, byte[] ticket, int length, CSteamID user)
        {
            if (validator == null || ticket == null || length < TicketSize || ticket.Length < TicketSize
                || ticket[0] != 'S' || ticket[1] != 'T' || ticket[2] != 'K' || ticket[3] != 'T')
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            uint number = BitConverter.ToUInt32(ticket, 12);
            KeyValuePair<CSteamID, bool> known;
            if (!S.tickets.TryGetValue(number, out known) || known.Value || known.Key != user
                || BitConverter.ToUInt64(ticket, 4) != user.m_SteamID)
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket;
            if (validator.authSessions.ContainsKey(user.m_SteamID))
                return EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest;
            validator.authSessions[user.m_SteamID] = number;
            // A valid ticket always gets OK, queued at once; Steam checks with its servers first
            // and can answer with other results.
            PostAuthResponse(validator, user, EAuthSessionResponse.k_EAuthSessionResponseOK);
            return EBeginAuthSessionResult.k_EBeginAuthSessionResultOK;
        }

        private static void PostAuthResponse(SteamNode validator, CSteamID user, EAuthSessionResponse response)
        {
            ValidateAuthTicketResponse_t answer = new ValidateAuthTicketResponse_t();
            answer.m_SteamID = user;
            answer.m_eAuthSessionResponse = response;
            answer.m_OwnerSteamID = user;
            SteamDispatch.Post(validator.queue, answer);
        }

        public static void CancelTicket(uint number)
        {
            KeyValuePair<CSteamID, bool> known;
            if (!S.tickets.TryGetValue(number, out known) || known.Value)
                return;
            S.tickets[number] = new KeyValuePair<CSteamID, bool>(known.Key, true);
            List<SteamNode> validators = new List<SteamNode>(S.users.Values);
            if (S.server != null)
                validators.Add(S.server);
            foreach (SteamNode validator in validators)
            {
                uint used;
                if (validator.authSessions.TryGetValue(known.Key.m_SteamID, out used) && used == number)
                    PostAuthResponse(validator, known.Key, EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled);
            }
        }

        // ---- Leaderboards ----

        public static SteamBoard Board(string name, bool create)
        {
            SteamBoard board;
            if (!S.boards.TryGetValue(name ?? "", out board) && create)
            {
                board = new SteamBoard();
                board.handle = S.nextBoard++;
                S.boards[name ?? ""] = board;
            }
            return board;
        }

        public static SteamBoard Board(SteamLeaderboard_t handle)
        {
            foreach (SteamBoard board in S.boards.Values)
            {
                if (board.handle == handle.m_SteamLeaderboard)
                    return board;
            }
            return null;
        }

        /// <summary>Entries best first; equal scores by earlier upload.</summary>
        public static List<SteamBoardEntry> Ranked(SteamBoard board)
        {
            List<SteamBoardEntry> list = new List<SteamBoardEntry>(board.entries);
            // Higher scores always rank first; a Steam board can sort ascending, with lower scores
            // ranked first.
            list.Sort((a, b) => a.score != b.score ? b.score.CompareTo(a.score) : a.seq.CompareTo(b.seq));
            return list;
        }

        public static int Rank(SteamBoard board, CSteamID user)
        {
            return Ranked(board).FindIndex(e => e.user == user) + 1;
        }

        public static LeaderboardScoreUploaded_t Upload(SteamBoard board, CSteamID user, ELeaderboardUploadScoreMethod method, int score, int[] details, int count)
        {
            LeaderboardScoreUploaded_t result = new LeaderboardScoreUploaded_t();
            result.m_nScore = score;
            if (board == null)
                return result;
            result.m_bSuccess = 1;
            result.m_hSteamLeaderboard = new SteamLeaderboard_t(board.handle);
            result.m_nGlobalRankPrevious = Rank(board, user);
            SteamBoardEntry entry = board.entries.Find(e => e.user == user);
            bool force = method == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate;
            // Keep-best always means a higher score here; on an ascending Steam board it means a
            // lower one.
            if (entry == null || (force ? score != entry.score : score > entry.score))
            {
                if (entry == null)
                {
                    entry = new SteamBoardEntry();
                    entry.user = user;
                    board.entries.Add(entry);
                }
                entry.score = score;
                entry.seq = S.nextSeq++;
                entry.details = new int[details == null ? 0 : Math.Max(0, Math.Min(count, details.Length))];
                if (entry.details.Length > 0)
                    Array.Copy(details, entry.details, entry.details.Length);
                result.m_bScoreChanged = 1;
            }
            result.m_nGlobalRankNew = Rank(board, user);
            return result;
        }

        // ---- Stats ----

        public static double SumStat(string name)
        {
            double sum = 0;
            double value;
            foreach (SteamUserRecord user in S.users.Values)
            {
                if (name != null && user.stats.TryGetValue(name, out value))
                    sum += value;
            }
            return sum;
        }

        // ---- Avatars ----

        public static int AvatarHandle(CSteamID id)
        {
            if (FindUser(id) == null)
                return 0;
            int index = S.images.IndexOf(id.m_SteamID);
            if (index < 0)
            {
                S.images.Add(id.m_SteamID);
                index = S.images.Count - 1;
            }
            return index + 1;
        }

        /// <summary>A 64x64 RGBA picture from the id: a mirrored 8x8 pattern in one colour on a light ground.</summary>
        public static bool AvatarImage(int handle, byte[] dest, int size)
        {
            if (handle < 1 || handle > S.images.Count || dest == null || size < 64 * 64 * 4 || dest.Length < 64 * 64 * 4)
                return false;
            ulong h = S.images[handle - 1] * 0x9E3779B97F4A7C15UL;
            h ^= h >> 29;
            h *= 0xBF58476D1CE4E5B9UL;
            h ^= h >> 32;
            byte r = (byte)(40 + (h & 0x9F)), g = (byte)(40 + ((h >> 8) & 0x9F)), b = (byte)(40 + ((h >> 16) & 0x9F));
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    int cx = x / 8, cy = y / 8;
                    int bit = 24 + cy * 4 + (cx < 4 ? cx : 7 - cx);
                    bool on = ((h >> bit) & 1) != 0;
                    int i = (y * 64 + x) * 4;
                    dest[i] = on ? r : (byte)235;
                    dest[i + 1] = on ? g : (byte)235;
                    dest[i + 2] = on ? b : (byte)235;
                    dest[i + 3] = 255;
                }
            }
            return true;
        }
    }
}
