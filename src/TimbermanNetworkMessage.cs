/// <summary>
/// Ids of the P2P messages between the two players; the id is the first byte of every packet.
/// </summary>
public enum TimbermanNetworkMessage : byte
{
	Connect,
	Ping,
	StartGame,
	PlayerUpdate,
	Ready,
}
