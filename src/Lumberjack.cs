using UnityEngine;

/// <summary>
/// A player's lumberjack: alive or dead, the side of the tree he stands on, and his death shown
/// once (sound and a grave left where he stood).
/// </summary>
public class Lumberjack : MonoBehaviour {

    public AudioSource dieSound;
    public bool isLeft;

    private bool alive = true;
    private bool dieShown;
    private GameObject rip;

    public bool isAlive()
    {
        return alive;
    }

    public void Die()
    {
        alive = false;
    }

    /// <summary>
    /// Back on his feet on the right side; the grave of his last death is taken away.
    /// </summary>
    public void Revive()
    {
        alive = true;
        isLeft = false;
        dieShown = false;
        if (rip != null)
            Destroy(rip);
        rip = null;
    }

    /// <summary>
    /// Shows the death once, however many times it is called.
    /// </summary>
    public void playDie()
    {
        if (dieShown)
            return;
        dieShown = true;
        if (dieSound != null)
            dieSound.Play();
    }

    /// <summary>
    /// Dies, shows it and leaves the environment's grave at his position (once per death).
    /// </summary>
    public void handleDie()
    {
        Die();
        playDie();

        Environment environment = GameEngine.Instance != null ? GameEngine.Instance.environment : null;
        if (rip == null && environment != null && environment.ripPrefab != null)
        {
            rip = (GameObject)Instantiate(environment.ripPrefab, transform.position, Quaternion.identity);
            rip.transform.parent = environment.transform;
            rip.transform.position = transform.position;
        }
        if (Platform.Current.AllowDebug)
            Debug.Log("[Lumberjack] died");
    }

    public void setColliderActive(bool state)
    {
        Collider c = GetComponent<Collider>();
        if (c != null)
            c.enabled = state;
    }
}
