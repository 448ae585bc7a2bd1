// Stand-in for the Steam client and back end (Steamworks.NET API), so the game's scripts run without
// Steam. This file: the SteamManager behaviour that starts the Steam API, runs its callbacks each
// frame and shuts it down.
using UnityEngine;
using Steamworks;

public class SteamManager : MonoBehaviour
{
    private static SteamManager s_Owner;
    private static bool s_Initialized;

    public static bool Initialized { get { return s_Initialized; } }

    private void Awake()
    {
        // Only the first manager starts Steam; another one stays idle.
        if (s_Owner != null)
            return;
        s_Owner = this;
        s_Initialized = SteamAPI.Init();
    }

    private void Update()
    {
        if (s_Owner == this && s_Initialized)
            SteamAPI.RunCallbacks();
    }

    private void OnDestroy()
    {
        if (s_Owner != this)
            return;
        s_Owner = null;
        if (s_Initialized)
            SteamAPI.Shutdown();
        s_Initialized = false;
    }
}
