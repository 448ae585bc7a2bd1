/*
 * Wraps Steam peer-to-peer networking for authentication. The constructor registers callbacks, and
 * every incoming session request is accepted whatever the remote ID. SendTicket packs a ticket and
 * the sender's Steam ID into a MsgP2PSendingTicket_t and sends it on the reliable channel.
 */
using UnityEngine;
using Steamworks;

public class NetworkTransport {
	/// <summary>
	/// The callbacks are held in fields so their registrations stay alive as long as this object
	/// does.
	/// </summary>
	protected Callback<P2PSessionRequest_t> m_P2PSessionRequest;
	protected Callback<P2PSessionConnectFail_t> m_P2PSessionConnectFail;

	public NetworkTransport () {
		m_P2PSessionRequest = Callback<P2PSessionRequest_t>.Create( OnP2PSessionRequest );
		m_P2PSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create( OnP2PSessionConnectFail );
	}

	public bool SendTicket(CSteamID steamIDFrom, CSteamID steamIDTo, byte[] ticket) {
		MsgP2PSendingTicket_t msg = new MsgP2PSendingTicket_t().SetToken(ticket).SetSteamID(steamIDFrom.m_SteamID);
		return SendNetMessage(steamIDTo, msg.ToBytes());
	}

	private bool SendNetMessage(CSteamID steamIDTo, byte[] message) {
		return SteamNetworking.SendP2PPacket(steamIDTo, message, (uint)message.Length, EP2PSend.k_EP2PSendReliable);
	}

	public void CloseConnection(CSteamID steamID) {
		SteamNetworking.CloseP2PSessionWithUser(steamID);
	}

	void OnP2PSessionConnectFail(P2PSessionConnectFail_t param) {
	}

	void OnP2PSessionRequest(P2PSessionRequest_t p2pSessionRequest) {
		SteamNetworking.AcceptP2PSessionWithUser(p2pSessionRequest.m_steamIDRemote);
	}
}
