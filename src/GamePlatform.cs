/// <summary>
/// The platforms the game runs on; SteamPlatform reports SteamPC.
/// </summary>
public enum GamePlatform
{
    SteamPC,
}
