/*
 * Holds one lobby player's Steam identity, ready state and stats; the copy constructor copies only
 * steamID, lumberId, name and isReady, so the stats stay 0.
 */
using Steamworks;
using UnityEngine;

public class LobbyMember
{
    public string name = "player";
    public CSteamID steamID;
    public int lumberId;
    public bool isReady;

    public int bestScore;
    public int rank;
    public int skill;
    public int winsScore;

    public LobbyMember()
    {
    }

    public LobbyMember(LobbyMember source)
    {
        this.steamID = source.steamID;
        this.lumberId = source.lumberId;
        this.name = source.name;
        this.isReady = source.isReady;
    }
}
