/// <summary>
/// What the gamepad manager needs from the game: it reports each new focus so the engine can
/// remember the focused control of the panel last brought in.
/// </summary>
public interface IGameEngine
{
	void SetLastFocusedButtonToPanel();
}
