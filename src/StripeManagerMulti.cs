using UnityEngine;

/// <summary>
/// The energy stripe of a two-player round: one value from 0 (player One's end) to 1 (player Two's
/// end), starting in the middle. Each cut pushes it one step towards the other player's end; the
/// player at the end it reaches dies by stripe. Only the deciding side moves it; the other side is
/// given the value.
/// </summary>
public class StripeManagerMulti : MonoBehaviour {

    public float step = 0.05f;

    private const float endTolerance = 0.0001f;

    private float energy = 0.5f;
    private GameMode mode;
    private bool killed;

    public float GetServerEnergy { get { return energy; } }

    public void Initialize(GameMode mode, MultiplayerManager manager)
    {
        this.mode = mode;
        energy = 0.5f;
        killed = false;
    }

    /// <summary>
    /// Decides in local play always, online only on the server, never in single-player.
    /// </summary>
    public void HandleTreeCut(PlayerId playerId, bool imServer)
    {
        if (mode == GameMode.SinglePlayer || (mode == GameMode.NetworkMultiplayer && !imServer))
            return;

        energy = Mathf.Clamp01(playerId == PlayerId.One ? energy + step : energy - step);
        if (energy >= 1f - endTolerance)
            energy = 1f;
        else if (energy <= endTolerance)
            energy = 0f;

        if (killed || (energy > 0f && energy < 1f))
            return;

        killed = true;
        PlayerId loser = energy >= 1f ? PlayerId.Two : PlayerId.One;
        if (Platform.Current.AllowDebug)
            Debug.Log("[StripeManagerMulti] stripe kills " + loser);
        if (GameEngine.Instance.environment != null)
            GameEngine.Instance.environment.killLumberjack((int)loser);
    }

    public void UpdateStripEnergy(float energy)
    {
        if (mode == GameMode.SinglePlayer)
            return;
        this.energy = Mathf.Clamp01(energy);
    }
}
