using UnityEngine;

/// <summary>
/// Gamepad navigation links of a control: the object focus moves to in each direction. A list row's
/// compass names the list's compass as parentCompass, which holds the scrollList.
/// </summary>
public class UIGamepadCompass : MonoBehaviour
{
	public GameObject nextUp;
	public GameObject nextDown;
	public GameObject nextLeft;
	public GameObject nextRight;

	public UIGamepadCompass parentCompass;
	public UIScrollList scrollList;

	/// <summary>
	/// The link for dir; null for NONE.
	/// </summary>
	public GameObject GetNext(UIGamepadManager.GAMEPAD_DIRECTION dir)
	{
		switch(dir)
		{
			case UIGamepadManager.GAMEPAD_DIRECTION.UP:
				return nextUp;
			case UIGamepadManager.GAMEPAD_DIRECTION.DOWN:
				return nextDown;
			case UIGamepadManager.GAMEPAD_DIRECTION.LEFT:
				return nextLeft;
			case UIGamepadManager.GAMEPAD_DIRECTION.RIGHT:
				return nextRight;
			default:
				return null;
		}
	}
}
