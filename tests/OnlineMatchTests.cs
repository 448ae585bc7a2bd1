/*
 * Plays online matches against a scripted opponent, Bob, whose SteamPeer joins the local game's
 * lobby or hosts a lobby of its own. The Opponent class plays Bob's side: it sets his lobby member
 * data and sends messages to the local Steam user. While it advances frames, it also answers
 * handshakes and records the chops and deaths the local game sends. QuickPlayAndMeet and
 * StartFirstRound bring a test to the point where both players are ready. The tests then check
 * round results, statistics, persistence, leaving and time-outs.
 */
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;
using Xunit;

public class OnlineMatchTests
{
    /// <summary>
    /// The opponent's game on another machine: it answers the handshake and pings as the joiner's
    /// MultiplayerManager does, and keeps the last player update it got.
    /// </summary>
    class Opponent
    {
        public readonly SteamPeer peer = new SteamPeer("Bob");
        /// <summary>
        /// Holds the chop directions from every PlayerUpdate the local game sends.
        /// </summary>
        public readonly List<byte> hits = new List<byte>();
        /// <summary>
        /// Holds the player ids of deaths reported in those updates; id 2 is skipped.
        /// </summary>
        public readonly List<byte> deaths = new List<byte>();
        /// <summary>
        /// When false, Connect and Ping go unanswered, which lets a test simulate a silent
        /// opponent.
        /// </summary>
        public bool answer = true;

        public void Join(CSteamID lobby, bool ready = false)
        {
            // Joins only when not already in that lobby, so Join can be called again just to
            // rewrite the member data.
            if (peer.Lobby != lobby)
            {
                peer.JoinLobby(lobby);
            }
            foreach (string[] data in new[] { new[] { "Name", "Bob" }, new[] { "lumberId", "1" }, new[] { "Best", "7" }, new[] { "Wins", "2" }, new[] { "Skill", "2" }, new[] { "Rank", "5" } })
            {
                peer.SetLobbyMemberData(data[0], data[1]);
            }
            // bool.ToString gives "True" or "False", the same form the tests write directly.
            peer.SetLobbyMemberData("isReady", ready.ToString());
        }

        public void Send(BaseServerMessage message)
        {
            // Sends to the local user's Steam id, so the local game receives the message from
            // Bob's peer.
            peer.SendP2P(SteamUser.GetSteamID(), message.ToBytes());
        }

        public void Run(float seconds)
        {
            // Advances 60 frames per second of time, so 0.5 s runs 30 frames; after each frame it
            // drains Bob's P2P queue.
            for (int frame = 0; frame < seconds * 60; frame++)
            {
                Host.Frame();
                byte[] data;
                CSteamID from;
                while (peer.ReadP2P(out data, out from))
                {
                    // The first byte of each packet is its message type.
                    TimbermanNetworkMessage id = (TimbermanNetworkMessage)data[0];
                    if ((id == TimbermanNetworkMessage.Connect || id == TimbermanNetworkMessage.Ping) && answer)
                    {
                        // Echoes a bare message of the same type, which is how the handshake and
                        // pings are answered.
                        Send(new BaseServerMessage(id));
                    }
                    else if (id == TimbermanNetworkMessage.PlayerUpdate)
                    {
                        PlayerUpdateMessage update = BaseServerMessage.ReadMessage<PlayerUpdateMessage>(data);
                        hits.AddRange(update.directions);
                        if (update.diedPlayerId != 2)
                        {
                            deaths.Add(update.diedPlayerId);
                        }
                    }
                }
            }
        }
    }

    static Opponent QuickPlayAndMeet(Scene scene)
    {
        scene.Command("tap QuickPlay", TextWriter.Null);
        // With no lobby found the screen says so. After 3 s the local game is waiting for an
        // opponent in its own lobby, which Bob then joins.
        Assert.Contains("Game not found", scene.Screen());
        scene.Run(3f);
        Assert.Contains("Waiting for opponent...", scene.Screen());
        Opponent bob = new Opponent();
        bob.Join(((SteamPlatform)Platform.Current).Network.Lobby);
        bob.Run(0.5f);
        Assert.Contains("[OpponentPanel]", scene.Screen());
        Assert.Equal("Bob", scene.opponentPanel.playerNameText.text);
        // After 3.5 s more with Bob answering, the screen asks for readiness.
        bob.Run(3.5f);
        Assert.Contains("Waiting for ready...", scene.Screen());
        return bob;
    }

    static Opponent StartFirstRound(Scene scene)
    {
        Opponent bob = QuickPlayAndMeet(scene);
        // Bob signals readiness through his member data, and the local player by tapping Ready.
        bob.peer.SetLobbyMemberData("isReady", "True");
        scene.Command("tap Ready", TextWriter.Null);
        return bob;
    }

    [Fact]
    public void QuickPlayMatchAgainstAnotherUserIsPlayedToTheEnd()
    {
        Scene scene = TestScene.Start();
        Opponent bob = StartFirstRound(scene);
        for (int round = 1; round <= 3; round++)
        {
            // After 4.5 s of Bob's frames the round is Playing.
            bob.Run(4.5f);
            Assert.Equal(ClientState.Playing, scene.multiplayerManager.ClientState);
            // Round 1 chops with the click command and later rounds with a key; either one gives
            // player One 1 point.
            scene.Command(round == 1 ? "click 900" : "press 0 Right", TextWriter.Null);
            // Bob's update carries two directions, which give player Two 2 points. The local chop
            // reaches Bob as the single direction 0.
            bob.Send(new PlayerUpdateMessage(new byte[] { 1, 1 }, new byte[] { 1, 1 }, 0.5f));
            bob.Run(0.2f);
            Assert.Equal(1, scene.engine.GetPlayerPoints(PlayerId.One));
            Assert.Equal(2, scene.engine.GetPlayerPoints(PlayerId.Two));
            Assert.Equal(new byte[] { 0 }, bob.hits.ToArray());
            bob.hits.Clear();
            // Bob reporting the death of player Two ends the round in the local player's favour.
            bob.Send(new PlayerUpdateMessage(new byte[0], new byte[0], 0.5f, (byte)PlayerId.Two));
            bob.Run(0.5f);
            Assert.True(scene.engine.IsPanelActive(PanelId.EndMultiplayerGamePanel));
            Assert.Contains("P1Wins: " + round + "/3", scene.Screen());
            if (round < 3)
            {
                scene.Command("tap Play", TextWriter.Null);
                // Between rounds both sides must be ready again: the local player taps Play and
                // Bob sends Ready.
                bob.Send(new BaseServerMessage(TimbermanNetworkMessage.Ready));
                bob.Run(1f);
            }
        }
        string screen = scene.Screen();
        Assert.Contains("P1Best: 1", screen);
        Assert.Contains("P2Best: 7", screen);
        Assert.Contains("Result1: You win", screen);
        Assert.True(scene.endPanel.gameOverBkg.activeSelf);
        // After a 3-0 win the totals show one multiplayer win, 3 online points (one point scored
        // in each of the 3 rounds) and one match. Bob then reads the win count back from the local
        // member data.
        Assert.Equal(1, scene.engine.WinPointsMulti);
        Assert.Equal(1, scene.engine.TotalMultiWins);
        Assert.Equal(3, scene.engine.TotalOnlinePoints);
        Assert.Equal(1, MultiplayerScene.TotalMatches);
        Assert.Equal(1, scene.engine.BestPointsMulti);
        Assert.Equal("1", bob.peer.GetLobbyMemberData(SteamUser.GetSteamID(), "Wins"));

        scene.Command("tap Play", TextWriter.Null);
        Assert.True(scene.engine.IsPanelActive(PanelId.RematchPanel));
        // Declining the rematch returns to the end panel, and LeaveMatch then returns to the
        // menus.
        scene.Command("tap RematchNo", TextWriter.Null);
        Assert.True(scene.engine.IsPanelActive(PanelId.EndMultiplayerGamePanel));
        scene.Command("tap LeaveMatch", TextWriter.Null);
        scene.Run(1f);
        Assert.Contains("[MultiplayerPanel]", scene.Screen());
        TestScene.NoExceptions();

        // A new scene that keeps the cloud data still shows the win.
        Scene again = TestScene.Start(keepCloud: true);
        Assert.Equal(1, again.engine.TotalMultiWins);
    }

    [Fact]
    public void DeathsGoOutWithSwappedIdsAndTheOpponentsThirdWinEndsTheMatch()
    {
        Scene scene = TestScene.Start();
        Opponent bob = StartFirstRound(scene);
        bob.Run(4.5f);
        TreeManager bobsTree = scene.engine.environment.getTreeManager(1);
        while (scene.engine.environment.getTreeManager(0).lumberJack.isAlive())
        {
            int branch = bobsTree.GetBranch(1);
            // Each pass, Bob chops once: he stays on his side when his branch 1 is empty, chops
            // left when it is 2, and chops right otherwise. Direction 1 means left and 0 means
            // right, as the first test's Right press arrived as 0.
            bool left = branch == 0 ? bobsTree.lumberJack.isLeft : branch == 2;
            bob.Send(new PlayerUpdateMessage(new byte[] { (byte)(left ? 1 : 0) }, new byte[] { 1 }, 0f));
            bob.Run(0.05f);
        }
        bob.Run(0.2f);
        // The local player's death reaches Bob as Two_Game_Over, and Bob has 10 points and the
        // round.
        Assert.Equal(new byte[] { (byte)PlayerId.Two_Game_Over }, bob.deaths.ToArray());
        Assert.Equal(10, scene.engine.GetPlayerPoints(PlayerId.Two));
        Assert.Contains("P2Wins: 1/3", scene.Screen());

        for (int round = 2; round <= 3; round++)
        {
            scene.Command("tap Play", TextWriter.Null);
            bob.peer.SetLobbyMemberData("isReady", "True");
            bob.Run(5.5f);
            Assert.Equal(ClientState.Playing, scene.multiplayerManager.ClientState);
            // In round 2, Bob reports player One dead, which gives Bob the round with no death
            // going out from the local side. In round 3 the local player loses by chopping into a
            // branch.
            if (round == 2)
            {
                bob.Send(new PlayerUpdateMessage(new byte[0], new byte[0], 0f, (byte)PlayerId.One));
            }
            else
            {
                LocalMatchTests.Lose(scene, 0);
            }
            bob.Run(0.2f);
            Assert.Contains("P2Wins: " + round + "/3", scene.Screen());
        }
        // Only the two local deaths were sent, each with a player-two id: Two_Game_Over in round 1
        // and Two in round 3.
        Assert.Equal(new byte[] { (byte)PlayerId.Two_Game_Over, (byte)PlayerId.Two }, bob.deaths.ToArray());
        Assert.True(scene.endPanel.gameOverBkg.activeSelf);
        Assert.Contains("Result1: You lose", scene.Screen());
        // A lost match adds no multiplayer win points but still counts as a match.
        Assert.Equal(0, scene.engine.WinPointsMulti);
        Assert.Equal(1, MultiplayerScene.TotalMatches);
        TestScene.NoExceptions();
    }

    [Fact]
    public void OpponentLeavingGivesTheOwnerTheWinAndLeavingReturnsToTheMenus()
    {
        Scene scene = TestScene.Start();
        Opponent bob = StartFirstRound(scene);
        bob.Run(4.5f);
        // Bob dies, giving the local owner round 1, and then leaves the lobby mid-match.
        bob.Send(new PlayerUpdateMessage(new byte[0], new byte[0], 0f, (byte)PlayerId.Two));
        bob.Run(0.5f);
        string seed = bob.peer.GetLobbyData("Seed");
        bob.peer.LeaveLobby();
        // Left alone, the local game counts the win, waits for a new opponent and writes a new
        // Seed to its lobby.
        scene.Run(2f);
        Assert.Equal(1, scene.engine.WinPointsMulti);
        Assert.Contains("Waiting for opponent...", scene.Screen());
        Assert.NotEqual(seed, SteamMatchmaking.GetLobbyData(((SteamPlatform)Platform.Current).Network.Lobby, "Seed"));

        // Leave removes the local lobby.
        scene.Command("tap Leave", TextWriter.Null);
        scene.Run(1f);
        Assert.Contains("[MultiplayerPanel]", scene.Screen());
        Assert.False(((SteamPlatform)Platform.Current).Network.IsLobbyExist);

        // A join request from Bob's new lobby afterwards leaves the local game out of any lobby,
        // in the menus and in single-player mode.
        CSteamID lobby = bob.peer.CreateLobby(ELobbyType.k_ELobbyTypePublic, 2);
        bob.peer.RequestJoin(lobby);
        scene.Run(2f);
        Assert.False(((SteamPlatform)Platform.Current).Network.IsLobbyExist);
        Assert.Contains("[MultiplayerPanel]", scene.Screen());
        Assert.Equal(GameMode.SinglePlayer, scene.engine.mode);
        TestScene.NoExceptions();
    }

    [Fact]
    public void SilenceTimesOutAndOkLeavesTheLobby()
    {
        Scene scene = TestScene.Start();
        Opponent bob = StartFirstRound(scene);
        // Right after Ready the state is still Connecting, waiting for Bob's handshake reply.
        Assert.Equal(ClientState.Connecting, scene.multiplayerManager.ClientState);
        bob.answer = false;
        // With Bob silent, 31 s of frames is enough for the local game to show the
        // closed-connection message.
        bob.Run(31f);
        Assert.Contains("The connection closed unexpectedly.", scene.Screen());
        Assert.Contains("[MessagePanel]", scene.Screen());
        // OK dismisses the message, returns to the multiplayer panel and resets the client state
        // to None.
        scene.Command("tap OK", TextWriter.Null);
        scene.Run(1f);
        Assert.Contains("[MultiplayerPanel]", scene.Screen());
        Assert.DoesNotContain("[MessagePanel]", scene.Screen());
        Assert.Equal(ClientState.None, scene.multiplayerManager.ClientState);
    }

    [Fact]
    public void LobbySearchJoinsTheFirstLobbyOrOnlyCountsThem()
    {
        Scene scene = TestScene.Start();
        Opponent bob = new Opponent();
        // Bob hosts a public two-member lobby that carries a seed and an environment id.
        CSteamID lobby = bob.peer.CreateLobby(ELobbyType.k_ELobbyTypePublic, 2);
        bob.peer.SetLobbyData("Seed", "42");
        bob.peer.SetLobbyData("EnvId", "2");
        bob.Join(lobby);
        // A direct SearchGame stays in SelectingLobby after 0.1 s without joining.
        scene.multiplayerManager.SearchGame();
        scene.Run(0.1f);
        Assert.Equal(ClientState.SelectingLobby, scene.multiplayerManager.ClientState);

        // Quick play instead joins Bob's lobby, loads the environment named by its EnvId and shows
        // Bob as the second avatar.
        scene.Command("tap QuickPlay", TextWriter.Null);
        bob.Run(5f);
        Assert.Equal(lobby, ((SteamPlatform)Platform.Current).Network.Lobby);
        Assert.Equal("Environment2(Clone)", scene.engine.environment.name);
        Assert.Equal("Bob", scene.multiplayerScene.avatarNames[1].text);
        Assert.Contains("Waiting for ready...", scene.Screen());
        TestScene.NoExceptions();
    }
}
