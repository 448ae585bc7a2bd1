/// <summary>
/// How the current game is played: alone (the menu background here), two players on one machine,
/// or two players over Steam.
/// </summary>
public enum GameMode
{
	SinglePlayer,
	LocalMultiplayer,
	NetworkMultiplayer,
}
