/*
 * Keeps one tree object per player and routes game commands to them by index, with the list index
 * serving as the player id. Awake creates the list, and initEnvironment must run afterwards. It
 * records the engine, seed and player count, caches screen x positions, resets the existing trees,
 * grows or shrinks the list to match the player count, and then reinitializes every tree. Most
 * per-player methods act only when the id is below the tree count; otherwise they do nothing and
 * log only when the platform allows debug output.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Environment : MonoBehaviour {

    public AudioClip music;
    public Transform[] treePosition;
    public GameObject ripPrefab;
    public GameObject shadowTimberPrefab;

    /// <summary>
    /// Created in Awake, so clearEnvironment's null check matters only if it is called before
    /// Awake.
    /// </summary>
    private List<TreeManager> treeManager;
    protected GameEngine gameEngine;
    protected int treeSeed;
    public float[] treeScreenPosition;
    public float singleTreeScreenPositionTreePosition;
    protected int playerCount = 1;

    public int PlayerCount { get { return playerCount; } }
    public bool isMultiplayer { get { return playerCount > 1; } }

    private void Awake()
    {
        treeManager = new List<TreeManager>();
    }

    public void initEnvironment(GameEngine gameEngine, int treeSeed, int playerCount = 1)
    {
        this.gameEngine = gameEngine;
        this.playerCount = playerCount;
        this.treeSeed = treeSeed;

        // Reads treePosition[0] and treePosition[1] even for a single player, so both anchors must
        // be assigned.
        treeScreenPosition = new float[2];
        treeScreenPosition[0] = Camera.main.WorldToScreenPoint(treePosition[0].position).x;
        treeScreenPosition[1] = Camera.main.WorldToScreenPoint(treePosition[1].position).x;
        // Screen x of the world origin, matching the single-player tree, which sits at local zero.
        singleTreeScreenPositionTreePosition = Camera.main.WorldToScreenPoint(Vector3.zero).x;

        // Resets the trees kept from an earlier run before the list is resized, so reused trees
        // start clean.
        clearEnvironment();

        if (treeManager.Count < playerCount)
            for (int i = treeManager.Count; i < playerCount; i++)
                InstantiateTree(i);
        else if (treeManager.Count > playerCount)
        {
            // Counts down from the last index, so RemoveAt(Count - 1) removes the same tree just
            // destroyed. Example: with 3 trees and playerCount 1, trees 2 and then 1 are
            // destroyed, leaving tree 0.
            for (int i = treeManager.Count - 1; i >= playerCount; i--)
            {
                treeManager[i].SelfDestroy();
                treeManager.RemoveAt(treeManager.Count - 1);
            }
        }

        // Each tree receives this environment, its own index and the shared treeSeed.
        for (int i = 0; i < treeManager.Count; ++i)
            treeManager[i].Initialize(this, i, treeSeed);

        GameEngine.Instance.InitializeExtraTrees();
    }

    private void InstantiateTree(int id)
    {
        GameObject go = (GameObject)Instantiate(gameEngine.treePrefab, Vector3.zero, Quaternion.identity);
        go.transform.parent = this.transform;

        // In multiplayer, each tree takes its anchor's local position, so treePosition needs one
        // entry per player.
        if(playerCount>1)
            go.transform.localPosition = treePosition[id].localPosition;
        else
            go.transform.localPosition = Vector3.zero;

        treeManager.Add(go.GetComponent<TreeManager>());
    }

    public void SelfDestroy()
    {
        // Clears the trees and removes their lumberjacks before the environment's GameObject, the
        // trees' parent, is destroyed.
        clearEnvironment();

        for (int i = 0; i < treeManager.Count; ++i)
            treeManager[i].DestroyLumberJack();

        Destroy(this.gameObject);
    }

    public void hideAllTimbers()
    {
        for (int i = 0; i < treeManager.Count; ++i)
            treeManager[i].hideCurrentTimber();
    }

    public void hideTimber(int id = 0)
    {
        if (id < treeManager.Count)
            treeManager[id].hideCurrentTimber();
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[hideTimber] Index out of range!");
        }
    }

    public void clearEnvironment()
    {
        if (treeManager == null)
            return;

        for (int i = 0; i < treeManager.Count; ++i)
            treeManager[i].clear();
    }

    public void setLumberJack(Lumberjack lumberjack, bool colliderActive, int id = 0)
    {
        if (id < treeManager.Count)
        {
            treeManager[id].setLumberJack(lumberjack, colliderActive);
            // Only tree 0 is flagged as the local player.
            treeManager[id].isLocalPlayer = id == 0;
        }
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[setLumberJack] Index out of range!");
        }
    }

    public void setTimberPlaying(int id = 0)
    {
        if (id < treeManager.Count)
            treeManager[id].setTimberPlaying();
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[setTimberPlaying] Index out of range!");
        }
    }

    public void setTimberTexture(Texture texture, int id = 0)
    {
        if (id < treeManager.Count)
            treeManager[id].setTimberTexture(texture);
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[setTimberTexture] Index out of range!");
        }
    }

    public void killLumberjack(int id = 0)
    {
        // Passes the id on together with a fixed true flag.
        if (id < treeManager.Count)
            treeManager[id].killLumberjack(id, true);
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[killLumberjack] Index out of range!");
        }
    }

    public void HandleLumberjackDie(int id = 0)
    {
        if (id < treeManager.Count)
            treeManager[id].lumberJack.handleDie();
        else
        {
            // Logs under the killLumberjack tag even though the failure comes from
            // HandleLumberjackDie.
            if (Platform.Current.AllowDebug)
                Debug.Log("[killLumberjack] Index out of range!");
        }
    }

    public void handleTreeHited(bool left, int strength, int id = 0)
    {
        if (id < treeManager.Count)
            treeManager[id].handleTreeHited(left, strength);
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[handleTreeHited] Index out of range!");
        }
    }

    public void updateLumberJack(int id, PlayerUpdateMessage msg)
    {
        if (id < treeManager.Count)
            treeManager[id].updateLumberJack(msg);
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[updateLumberJack] Index out of range!");
        }
    }

    public TreeManager getTreeManager(int id)
    {
        if (id < treeManager.Count)
            return treeManager[id];
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[getTreeManager] Index out of range!");
        }
        // An out-of-range id yields null, so callers must check the result.
        return null;
    }

    public void setInptAllowed(PlayerId playerId, bool state)
    {
        // The PlayerId value is used directly as the tree index.
        var id = (int)playerId;
        if (id < treeManager.Count)
        {
            if(Platform.Current.AllowDebug)
                Debug.Log("setInptAllowed: " + id);
            treeManager[id].InputAllowed = state;
        }
        else
        {
            if (Platform.Current.AllowDebug)
                Debug.Log("[setInptAllowed] Index out of range!");
        }
    }

    public void HandleInput()
    {
        // In network multiplayer, only tree 0 is polled for input. Other modes poll every tree,
        // always calling CheckSticks before HandleInput.
        if (gameEngine.mode == GameMode.NetworkMultiplayer)
        {
            treeManager[0].CheckSticks();
            treeManager[0].HandleInput();
        }
        else
        {
            for (int i = 0; i < treeManager.Count; ++i)
            {
                treeManager[i].CheckSticks();
                treeManager[i].HandleInput();
            }
        }
    }
}
