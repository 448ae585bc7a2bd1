using UnityEngine;

/// <summary>
/// The lobby panel; buttonToHover takes the gamepad focus after the ready toggle.
/// </summary>
public class LobbyPanel : MonoBehaviour
{
	public GameObject buttonToHover;
}
