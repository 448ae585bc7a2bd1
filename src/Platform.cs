/*
 * Lazily supplies the shared IPlatform, reusing a SteamPlatform already in the scene or else
 * creating one; Initialize runs its setup with null only on the first call.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
    static bool _platformInitialized = false;
    public static IPlatform _platform = null;
    public static IPlatform Current
    {
        get
        {
            if (_platform == null)
            {
                _platform = FindObjectOfType<SteamPlatform>();
                if (_platform == null) _platform = CreatePlatform();
            }

            return _platform;
        }
    }

    static IPlatform CreatePlatform()
    {
        GameObject go = new GameObject();
        go.name = "Platform";
        // Keeps the created platform alive across scene loads, so Current need not recreate it.
        DontDestroyOnLoad(go);

        return go.AddComponent<SteamPlatform>();
    }

    public static void Initialize()
    {
        if (!_platformInitialized)
        {
            _platformInitialized = true;
            Current.Initialize(null);
        }
    }
}
