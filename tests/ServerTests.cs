/*
 * Exercises the game server and the peer-to-peer authentication player with simulated Steam peers.
 * Messages are raw byte arrays whose first four bytes hold the message type. The helpers build
 * client messages, send them to the server's Steam id, run the scene briefly and read back replies
 * with world updates filtered out. The server tests follow connection, authentication, slot
 * assignment, time-outs and shutdown. The P2PAuthPlayer tests check the ticket exchange and which
 * auth sessions EndGame ends.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Steamworks;
using UnityEngine;
using Xunit;
using Result = Steamworks.EBeginAuthSessionResult;
using State = TimbermanServer.ServerState;

public class ServerTests
{
    /// <summary>
    /// Drains every pending packet for the peer and drops k_EMsgServerUpdateWorld, so tests see
    /// only direct replies.
    /// </summary>
    static List<byte[]> Read(SteamPeer peer)
    {
        List<byte[]> got = new List<byte[]>();
        byte[] data;
        CSteamID from;
        while (peer.ReadP2P(out data, out from))
        {
            if (Id(data) != EMessage.k_EMsgServerUpdateWorld)
            {
                got.Add(data);
            }
        }
        return got;
    }

    /// <summary>
    /// Reads the type from the first four bytes in the machine's byte order; data shorter than four
    /// bytes throws.
    /// </summary>
    static EMessage Id(byte[] data) => (EMessage)BitConverter.ToInt32(data, 0);

    static void Send(SteamPeer peer, byte[] message) => peer.SendP2P(SteamPeer.ServerDetails.SteamID, message);

    static void Update(SteamPeer peer, uint position)
    {
        MsgClientSendLocalUpdate_t msg = new MsgClientSendLocalUpdate_t();
        msg.SetShipPosition(position);
        Send(peer, msg.ToBytes());
    }

    /// <summary>
    /// Sends, runs 0.1 s and requires exactly one reply, so the test fails on none or on several.
    /// </summary>
    static byte[] Ask(Scene scene, SteamPeer peer, byte[] message)
    {
        Send(peer, message);
        scene.Run(0.1f);
        return Assert.Single(Read(peer));
    }

    static byte[] Auth(Scene scene, SteamPeer peer, byte[] ticket)
    {
        MsgClientBeginAuthentication_t msg = new MsgClientBeginAuthentication_t();
        msg.SetToken(ticket);
        return Ask(scene, peer, msg.ToBytes());
    }

    /// <summary>
    /// Wraps a token in a P2PSendingTicket message stamped with from's Steam id and returns whether
    /// the player accepts it.
    /// </summary>
    static bool Give(P2PAuthPlayer player, SteamPeer from, byte[] token) => player.HandleMessage(EMessage.k_EMsgP2PSendingTicket,
        new MsgP2PSendingTicket_t().SetSteamID(from.SteamID.m_SteamID).SetToken(token).ToBytes());

    /// <summary>
    /// BIsAuthOk is non-public, so it is reached by reflection.
    /// </summary>
    static bool AuthOk(P2PAuthPlayer player) => (bool)typeof(P2PAuthPlayer)
        .GetMethod("BIsAuthOk", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(player, null);

    /// <summary>A client connects, authenticates, lives past 5 s by its updates, pings and leaves.</summary>
    [Fact]
    public void ClientConnectsAuthenticatesUpdatesPingsAndLeaves()
    {
        // The braces in the user name must appear unchanged in the server name. The variable is
        // cleared right after the scene starts.
        System.Environment.SetEnvironmentVariable("STEAM_USER_NAME", "Jo {1}");
        Scene scene = TestScene.Start();
        System.Environment.SetEnvironmentVariable("STEAM_USER_NAME", null);
        Assert.Contains(TestScene.log, l => l.StartsWith("TimbermanServer connected to Steam successfully"));
        SteamServerDetails details = SteamPeer.ServerDetails;
        SteamPeer bob = new SteamPeer("Bob");

        // A bare initiate-connection message is answered with the server's info: its Steam id, its
        // secure flag and its name.
        byte[] reply = Ask(scene, bob, BitConverter.GetBytes((int)EMessage.k_EMsgClientInitiateConnection));
        var info = BaseMsgServer.ReadMessage<MsgServerSendInfo_t>(reply);
        Assert.Equal(details.SteamID.m_SteamID, info.GetSteamIDServer());
        Assert.True(info.GetSecure());
        Assert.Equal("Jo {1}'s game", info.GetServerName());

        reply = Auth(scene, bob, bob.GetAuthTicket());
        Assert.Equal(EMessage.k_EMsgServerPassAuthentication, Id(reply));
        uint position = BaseMsgServer.ReadMessage<MsgServerPassAuthentication_t>(reply).GetPlayerPosition();
        // The first authenticated player gets position 0.
        Assert.Equal(0u, position);
        // Seven updates one second apart keep Bob connected past the 5 s time-out.
        for (int i = 0; i < 7; i++)
        {
            Update(bob, position);
            scene.Run(1f);
        }
        Assert.Equal(1, scene.server.m_uPlayerCount);
        Assert.Equal("Bob", SteamPeer.ServerDetails.Users[bob.SteamID].Key);

        reply = Ask(scene, bob, BitConverter.GetBytes((int)EMessage.k_EMsgClientPing));
        Assert.Equal(EMessage.k_EMsgServerPingResponse, Id(reply));
        // Leaving frees the slot and removes Bob from the server's user list.
        Send(bob, BitConverter.GetBytes((int)EMessage.k_EMsgClientLeavingServer));
        scene.Run(0.1f);
        Assert.Equal(0, scene.server.m_uPlayerCount);
        Assert.False(SteamPeer.ServerDetails.Users.ContainsKey(bob.SteamID));
        TestScene.NoExceptions();
    }

    /// <summary>A bad ticket and a third player are refused; players hear the exit on destroy.</summary>
    [Fact]
    public void BadTicketAndThirdPlayerAreRefusedAndExitReachesPlayers()
    {
        Scene scene = TestScene.Start();
        SteamPeer bob = new SteamPeer("Bob"), ann = new SteamPeer("Ann"), cy = new SteamPeer("Cy");
        // Bob presenting Ann's ticket fails, while his own passes and takes position 0. Ann then
        // gets position 1, and Cy, a third player, is refused.
        Assert.Equal(EMessage.k_EMsgServerFailAuthentication, Id(Auth(scene, bob, ann.GetAuthTicket())));
        Assert.Equal(EMessage.k_EMsgServerPassAuthentication, Id(Auth(scene, bob, bob.GetAuthTicket())));
        byte[] pass = Auth(scene, ann, ann.GetAuthTicket());
        Assert.Equal(1u, BaseMsgServer.ReadMessage<MsgServerPassAuthentication_t>(pass).GetPlayerPosition());
        Assert.Equal(EMessage.k_EMsgServerFailAuthentication, Id(Auth(scene, cy, cy.GetAuthTicket())));
        Assert.Equal(State.k_EServerWaitingForPlayers, scene.server.m_eGameState);

        // Destroying the server sends the exit message to each authenticated player; Cy, who was
        // refused, gets nothing.
        UnityEngine.Object.Destroy(scene.server);
        Host.Frame();
        Assert.Equal(EMessage.k_EMsgServerExiting, Id(Assert.Single(Read(bob))));
        Assert.Equal(EMessage.k_EMsgServerExiting, Id(Assert.Single(Read(ann))));
        Assert.Empty(Read(cy));
        TestScene.NoExceptions();
    }

    /// <summary>Waiting goes active with a player; updates for another's slot keep no one past 5 s.</summary>
    [Fact]
    public void GoesActiveWithAPlayerAndSilentPlayersTimeOut()
    {
        Scene scene = TestScene.Start();
        // After 2.5 s with no players the server is still waiting; Bob's authentication makes it
        // active.
        scene.Run(2.5f);
        Assert.Equal(State.k_EServerWaitingForPlayers, scene.server.m_eGameState);
        SteamPeer bob = new SteamPeer("Bob"), ann = new SteamPeer("Ann");
        Auth(scene, bob, bob.GetAuthTicket());
        Assert.Equal(State.k_EServerActive, scene.server.m_eGameState);
        Auth(scene, ann, ann.GetAuthTicket());

        // Ann sends updates for position 0, which is Bob's slot, and the server logs each as not
        // hers. After four seconds both players are still counted.
        for (int i = 0; i < 4; i++)
        {
            Update(ann, 0);
            scene.Run(1f);
        }
        Assert.Equal(2, scene.server.m_uPlayerCount);
        Assert.Contains(TestScene.log, l => l.StartsWith("Got a client data update for a position that does not belong"));
        // More than 5 s after their authentication neither player has sent a valid update, so both
        // are dropped.
        Update(ann, 0);
        scene.Run(1.2f);
        Assert.Equal(0, scene.server.m_uPlayerCount);
        TestScene.NoExceptions();
    }

    /// <summary>The peer starts; his ticket submitted, ours sent once in reply, Steam's answer recorded.</summary>
    [Fact]
    public void PeerStartsTicketExchangeAndSteamAnswerIsRecorded()
    {
        TestScene.Start();
        SteamPeer bob = new SteamPeer("Bob");
        P2PAuthPlayer player = new P2PAuthPlayer(new NetworkTransport());
        // The player is bound to Bob's Steam id before any ticket is given.
        player.InitPlayer(bob.SteamID);
        // Bob's ticket is accepted; one frame later Steam's response is logged and BIsAuthOk
        // holds.
        Assert.True(Give(player, bob, bob.GetAuthTicket()));
        Host.Frame();
        Assert.Contains(TestScene.log, l => l.StartsWith("P2P:: Received steam response for account=" + bob.SteamID.GetAccountID().m_AccountID));
        Assert.True(AuthOk(player));

        // In reply, the player sends our own ticket to Bob exactly once, stamped with the local
        // Steam id.
        var ours = BaseMsgServer.ReadMessage<MsgP2PSendingTicket_t>(Assert.Single(Read(bob)));
        Assert.Equal(SteamUser.GetSteamID().m_SteamID, ours.GetSteamID());
        // Once Bob cancels his ticket and a frame passes, the player no longer counts as
        // authenticated.
        bob.CancelAuthTicket();
        Host.Frame();
        Assert.False(AuthOk(player));
        TestScene.NoExceptions();
    }

    /// <summary>A ticket of another sender is refused; we start; EndGame cancels ours and ends his.</summary>
    [Fact]
    public void ForeignTicketRefusedAndEndGameCancelsOursAndEndsHis()
    {
        TestScene.Start();
        SteamPeer bob = new SteamPeer("Bob"), ann = new SteamPeer("Ann");
        P2PAuthPlayer player = new P2PAuthPlayer(new NetworkTransport());
        player.InitPlayer(bob.SteamID);
        // Ann's ticket is refused because the player was set up for Bob.
        Assert.False(Give(player, ann, ann.GetAuthTicket()));
        player.StartAuthPlayer();
        byte[] his = bob.GetAuthTicket();
        Assert.True(Give(player, bob, his));
        var ours = BaseMsgServer.ReadMessage<MsgP2PSendingTicket_t>(Assert.Single(Read(bob)));

        CSteamID me = SteamUser.GetSteamID();
        // Our ticket begins a server session, while Bob's ticket is reported as a duplicate,
        // meaning a session for it is already open.
        Assert.Equal(Result.k_EBeginAuthSessionResultOK, SteamGameServer.BeginAuthSession(ours.GetTokenPtr(), (int)ours.GetTokenLen(), me));
        Assert.Equal(Result.k_EBeginAuthSessionResultDuplicateRequest, SteamUser.BeginAuthSession(his, his.Length, bob.SteamID));
        // EndGame makes our ticket invalid and ends Bob's session, so his ticket can begin a
        // session again.
        player.EndGame();
        Assert.Equal(Result.k_EBeginAuthSessionResultInvalidTicket, SteamGameServer.BeginAuthSession(ours.GetTokenPtr(), (int)ours.GetTokenLen(), me));
        Assert.Equal(Result.k_EBeginAuthSessionResultOK, SteamUser.BeginAuthSession(his, his.Length, bob.SteamID));
        TestScene.NoExceptions();
    }
}
