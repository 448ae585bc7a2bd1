/*
 * Lowers the back button's parent to y -6.088 on screens narrower than 3:2, such as 4:3, and does
 * nothing when there is no main camera.
 */
using UnityEngine;

public class LocalMultiplayerBackButtonPanel : MonoBehaviour 
{
    public UIPanel panel;
    public UIButton button;

	// Use this for initialization
	void Start () 
    {
	    if (Camera.main == null)
        {
            return;
        }

        if (Camera.main.aspect < 1.5f)
        {
             Vector3 value = button.transform.parent.localPosition;
             value.y = -6.088f;
             button.transform.parent.localPosition = value;
        }
	}
}
