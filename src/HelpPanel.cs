/*
 * Pages through a two-page help screen with next and prev buttons. OnShow puts page 1 in place and
 * page 2 at x 36. NextButton and PrevButton then swap the pages and show the opposite button. They
 * also point the back button's gamepad left and right neighbours, and the hover focus, at
 * whichever button is visible.
 */
using UnityEngine;

public class HelpPanel : MonoBehaviour {
    public UIButton nextBtn;
    public UIButton prevBtn;
    public UIButton backBtn;
    public UIPanel helpPanel_1;
    public UIPanel helpPanel_2;

    public void OnShow()
    {
        helpPanel_1.transform.localPosition = new Vector3(0, 0, 0);
        helpPanel_2.transform.localPosition = new Vector3(36, 0, 0);

        nextBtn.gameObject.SetActive(true);
        prevBtn.gameObject.SetActive(false);
        // Both the back button's left and right lead to the only visible navigation button.
        backBtn.gamepadCompass.nextLeft = nextBtn.gameObject;
        backBtn.gamepadCompass.nextRight = nextBtn.gameObject;
    }

    public void NextButton()
    {
        nextBtn.gameObject.SetActive(false);
        prevBtn.gameObject.SetActive(true);

        helpPanel_1.Dismiss();
        helpPanel_2.BringIn();

        backBtn.gamepadCompass.nextLeft = prevBtn.gameObject;
        backBtn.gamepadCompass.nextRight = prevBtn.gameObject;
        UIGamepadManager.instance.HoverFocusTo(prevBtn.gameObject, false);
    }

    public void PrevButton()
    {
        nextBtn.gameObject.SetActive(true);
        prevBtn.gameObject.SetActive(false);

        helpPanel_1.BringIn();
        helpPanel_2.Dismiss();

        backBtn.gamepadCompass.nextLeft = nextBtn.gameObject;
        backBtn.gamepadCompass.nextRight = nextBtn.gameObject;
        UIGamepadManager.instance.HoverFocusTo(nextBtn.gameObject, false);
    }
}
