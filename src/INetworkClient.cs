/// <summary>
/// What a player's tree reports to the match: hits, cuts and the lumberjack's death.
/// </summary>
public interface INetworkClient
{
	bool IsLocalPlayer(int playerId);
	void TreeHitted(int playerId, bool left, int strength);
	void TreeCutted(int playerId);
	void LuberjackDied(int playerId, bool dieByStripe);
}
