/// <summary>
/// A player's slot, also used as its tree index. The _Game_Over values are the player's id plus 10
/// and mark a death by the energy stripe rather than by a branch.
/// </summary>
public enum PlayerId
{
	One = 0,
	Two = 1,
	One_Game_Over = 10,
	Two_Game_Over = 11,
}
