/// <summary>
/// Ids of the game server messages, sent as an Int32 at the start of each packet. Server to client
/// from 1, client to server from 100, player to player (P2P ticket) from 200.
/// </summary>
public enum EMessage : int
{
	k_EMsgServerSendInfo = 1,
	k_EMsgServerFailAuthentication = 2,
	k_EMsgServerPassAuthentication = 3,
	k_EMsgServerUpdateWorld = 4,
	k_EMsgServerExiting = 5,
	k_EMsgServerPingResponse = 6,

	k_EMsgClientInitiateConnection = 100,
	k_EMsgClientBeginAuthentication = 101,
	k_EMsgClientSendLocalUpdate = 102,
	k_EMsgClientPing = 103,
	k_EMsgClientLeavingServer = 104,

	k_EMsgP2PSendingTicket = 200,
}
