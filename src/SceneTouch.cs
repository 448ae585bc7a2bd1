using UnityEngine;
using TouchScript.InputSources;

/// <summary>
/// The scene's touch objects, which SteamPlatform switches on for the --touchInput and
/// --touchDebugger launch options.
/// </summary>
public class SceneTouch : MonoBehaviour
{
    public GameObject mouseInput;
    public Win7TouchInput win7touches;
    public Win8TouchInput win8touches;
    public GameObject touchDebugger;
}
