using UnityEngine;
using TeamUtility.IO;

/// <summary>
/// One player's tree: a fixed column of segments (level 0 is the lowest, at the lumberjack's
/// height) whose branch sides come only from the seed, the lumberjack standing at its foot, and
/// that player's chopping input.
/// </summary>
public class TreeManager : MonoBehaviour {

    public const int Height = 10;
    public const int NoBranch = 0;
    public const int LeftBranch = 1;
    public const int RightBranch = 2;

    private const int bareSegments = 3;
    private const float stickDeadZone = 0.5f;
    private const float sideOffset = 1f;

    public Lumberjack lumberJack;
    public INetworkClient networkClient;
    public bool isLocalPlayer;
    public bool InputAllowed;

    private Environment environment;
    private int id;
    private System.Random random;
    private int[] branches = new int[Height];
    private int points;
    private bool stickPushed;

    /// <summary>
    /// The points of this round (one per cut); GameEngine resets them when a game starts.
    /// </summary>
    public int Points { get { return points; } set { points = value; } }

    /// <summary>
    /// Builds the column from the seed: the lowest segments are bare, the rest drawn in order. The
    /// tree takes no input and has no network client until its new mode sets them.
    /// </summary>
    public void Initialize(Environment environment, int id, int seed)
    {
        this.environment = environment;
        this.id = id;
        InputAllowed = false;
        networkClient = null;
        random = new System.Random(seed);
        points = 0;
        stickPushed = false;
        for (int i = 0; i < Height; i++)
            branches[i] = i < bareSegments ? NoBranch : DrawBranch(branches[i - 1]);
    }

    public void clear()
    {
        for (int i = 0; i < Height; i++)
            branches[i] = NoBranch;
        points = 0;
    }

    /// <summary>
    /// 0 no branch, 1 left, 2 right; 0 outside the column.
    /// </summary>
    public int GetBranch(int level)
    {
        if (level < 0 || level >= Height)
            return NoBranch;
        return branches[level];
    }

    // A segment above a branched one stays bare, so the lumberjack can always switch sides.
    private int DrawBranch(int below)
    {
        if (below != NoBranch || random == null)
            return NoBranch;
        return random.Next(3);
    }

    /// <summary>
    /// One hit from that side: he moves there; a branch at his level on that side kills him,
    /// else the lowest segment is cut, the tree comes down one and a branch reaching him kills him.
    /// </summary>
    public void handleTreeHited(bool left, int strength)
    {
        if (lumberJack == null || !lumberJack.isAlive())
            return;

        StandOn(left);
        if (networkClient != null)
            networkClient.TreeHitted(id, left, strength);

        int side = left ? LeftBranch : RightBranch;
        if (branches[0] == side)
        {
            killLumberjack(id, false);
            return;
        }

        points++;
        if (networkClient != null)
            networkClient.TreeCutted(id);
        for (int i = 0; i < Height - 1; i++)
            branches[i] = branches[i + 1];
        branches[Height - 1] = DrawBranch(branches[Height - 2]);

        if (branches[0] == side)
            killLumberjack(id, false);
    }

    /// <summary>
    /// Replays the remote player's hits: directions 1 = left, with their strengths.
    /// </summary>
    public void updateLumberJack(PlayerUpdateMessage msg)
    {
        if (msg == null || msg.directions == null)
            return;
        for (int i = 0; i < msg.directions.Length; i++)
        {
            int strength = msg.strengths != null && i < msg.strengths.Length ? msg.strengths[i] : 1;
            handleTreeHited(msg.directions[i] == 1, strength);
        }
    }

    /// <summary>
    /// The Left/Right buttons of this tree's player, and a mouse click (on the side of the tree
    /// where it fell): online every click, as only this tree takes input; else when this tree is
    /// the one nearest to it on screen.
    /// </summary>
    public void HandleInput()
    {
        if (!InputAllowed || lumberJack == null)
            return;

        if (InputManager.GetButtonDown(InputAdapter.Instance.GetNameId("Left", id)))
            handleTreeHited(true, 1);
        if (InputManager.GetButtonDown(InputAdapter.Instance.GetNameId("Right", id)))
            handleTreeHited(false, 1);

        if (Input.GetMouseButtonDown(0) && environment != null)
        {
            float x = Input.mousePosition.x;
            if (GameEngine.Instance.mode == GameMode.NetworkMultiplayer || NearestTree(x) == id)
                handleTreeHited(x < TreeScreenX(id), 1);
        }
    }

    /// <summary>
    /// The horizontal stick past the dead zone hits once per push (negative = left); the stick
    /// must come back inside the dead zone before the next push.
    /// </summary>
    public void CheckSticks()
    {
        if (!InputAllowed || lumberJack == null)
            return;

        float h = InputManager.GetAxisRaw(InputAdapter.Instance.GetNameId("Horizontal", id));
        if (Mathf.Abs(h) <= stickDeadZone)
        {
            stickPushed = false;
            return;
        }
        if (stickPushed)
            return;
        stickPushed = true;
        handleTreeHited(h < 0f, 1);
    }

    private float TreeScreenX(int tree)
    {
        if (environment.PlayerCount > 1)
            return environment.treeScreenPosition[tree];
        return environment.singleTreeScreenPositionTreePosition;
    }

    private int NearestTree(float x)
    {
        int count = environment.PlayerCount > 1 ? Mathf.Min(environment.PlayerCount, environment.treeScreenPosition.Length) : 1;
        int nearest = 0;
        for (int i = 1; i < count; i++)
            if (Mathf.Abs(x - TreeScreenX(i)) < Mathf.Abs(x - TreeScreenX(nearest)))
                nearest = i;
        return nearest;
    }

    private void StandOn(bool left)
    {
        lumberJack.isLeft = left;
        lumberJack.transform.localPosition = new Vector3(left ? -sideOffset : sideOffset, 0f, 0f);
    }

    /// <summary>
    /// Puts him under this tree, alive, on the right side; a previous lumberjack goes.
    /// </summary>
    public void setLumberJack(Lumberjack newLumberjack, bool colliderActive)
    {
        if (lumberJack != null && lumberJack != newLumberjack)
            Destroy(lumberJack.gameObject);
        lumberJack = newLumberjack;
        if (newLumberjack == null)
            return;
        newLumberjack.transform.parent = transform;
        newLumberjack.Revive();
        StandOn(false);
        newLumberjack.setColliderActive(colliderActive);
    }

    public void setTimberPlaying()
    {
        if (lumberJack == null)
            return;
        lumberJack.gameObject.SetActive(true);
        lumberJack.Revive();
        StandOn(false);
        stickPushed = false;
    }

    public void setTimberTexture(Texture texture)
    {
        if (lumberJack == null)
            return;
        Renderer r = lumberJack.GetComponent<Renderer>();
        if (r != null)
            r.material.mainTexture = texture;
    }

    public void hideCurrentTimber()
    {
        if (lumberJack != null)
            lumberJack.gameObject.SetActive(false);
    }

    /// <summary>
    /// Kills him if alive and tells the network client how he died.
    /// </summary>
    public void killLumberjack(int id, bool byStripe)
    {
        if (lumberJack == null || !lumberJack.isAlive())
            return;
        if (Platform.Current.AllowDebug)
            Debug.Log("[TreeManager] lumberjack " + id + " killed" + (byStripe ? " by stripe" : ""));
        lumberJack.handleDie();
        if (networkClient != null)
            networkClient.LuberjackDied(id, byStripe);
    }

    public void DestroyLumberJack()
    {
        if (lumberJack != null)
            Destroy(lumberJack.gameObject);
        lumberJack = null;
    }

    public void SelfDestroy()
    {
        Destroy(gameObject);
    }
}
