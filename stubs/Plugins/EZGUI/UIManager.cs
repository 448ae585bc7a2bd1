// Stand-in for the EZ GUI plug-in's UIManager, for running the game's scripts outside the engine.
using UnityEngine;

public class UIManager : MonoBehaviour
{
    private static UIManager s_instance;

    public static UIManager instance
    {
        get
        {
            if (s_instance == null)
                s_instance = FindObjectOfType<UIManager>();
            return s_instance;
        }
    }

    public bool blockInput;
    public bool blockInputHard;

    void Awake()
    {
        s_instance = this;
    }

    // Host's tap on a control: dropped (false) while input is blocked. Repeat buttons get PRESS then RELEASE.
    public bool Tap(AutoSpriteControlBase control)
    {
        if (blockInput || blockInputHard || control == null)
            return false;
        POINTER_INFO ptr = new POINTER_INFO();
        UIButton button = control as UIButton;
        if (button != null && button.repeat)
        {
            ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
            control.OnInput(ptr);
            ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
        }
        else
        {
            ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
        }
        control.OnInput(ptr);
        return true;
    }
}
