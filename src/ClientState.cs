/// <summary>
/// States of the online match client in MultiplayerManager, from lobby search to the end of a
/// round. None means no online match is going on.
/// </summary>
public enum ClientState
{
	None,
	SelectingLobby,
	SearchingLobby,
	CreatingLobby,
	CreatingPrivateLobby,
	EnteringLobby,
	LeavingLobby,
	WaitingForLoadScene,
	WaitingForOponent,
	Presentation,
	WaitingForReady,
	Connecting,
	Connected,
	RestartingConnection,
	RestartingScene,
	WarmUp,
	Playing,
	Died,
}
