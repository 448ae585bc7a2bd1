// Stand-in for the EZ GUI plug-in's controls (IUIObject, AutoSpriteControlBase, UIButton,
// UIListButton, POINTER_INFO), for running the game's scripts outside the engine.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public interface IUIObject
{
    GameObject gameObject { get; }
    void OnInput(POINTER_INFO ptr);
}

public interface IUIListObject : IUIObject
{
}

public class POINTER_INFO
{
    public enum INPUT_EVENT { NO_CHANGE, PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }

    public INPUT_EVENT evt;

    /// <summary>
    /// id is ignored here, unlike EZ GUI's Reset, which stores it.
    /// </summary>
    public void Reset(int id)
    {
        evt = INPUT_EVENT.NO_CHANGE;
    }
}

public class AutoSpriteControlBase : MonoBehaviour, IUIObject
{
    public bool controlIsEnabled = true;

    public virtual void OnInput(POINTER_INFO ptr)
    {
    }
}

public class UIButton : AutoSpriteControlBase
{
    public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

    public CONTROL_STATE controlState;
    public bool repeat;
    public AudioSource soundOnClick;
    public UIGamepadCompass gamepadCompass;
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    private bool pressed;

    /// <summary>
    /// Only records the state here. EZ GUI's also changes the button's look.
    /// </summary>
    public void SetControlState(CONTROL_STATE s)
    {
        controlState = s;
    }

    // A disabled control ignores input; TAP invokes (plain buttons), RELEASE after PRESS invokes (repeat buttons).
    public override void OnInput(POINTER_INFO ptr)
    {
        if (!controlIsEnabled)
            return;
        switch (ptr.evt)
        {
            case POINTER_INFO.INPUT_EVENT.MOVE:
                SetControlState(CONTROL_STATE.OVER);
                break;
            case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
                SetControlState(CONTROL_STATE.NORMAL);
                break;
            case POINTER_INFO.INPUT_EVENT.PRESS:
                pressed = true;
                SetControlState(CONTROL_STATE.ACTIVE);
                break;
            case POINTER_INFO.INPUT_EVENT.RELEASE:
                bool wasPressed = pressed;
                pressed = false;
                SetControlState(CONTROL_STATE.NORMAL);
                if (repeat && wasPressed)
                    InvokeMethod();
                break;
            case POINTER_INFO.INPUT_EVENT.TAP:
                pressed = false;
                SetControlState(CONTROL_STATE.NORMAL);
                if (!repeat)
                {
                    if (soundOnClick != null)
                        soundOnClick.PlayOneShot(soundOnClick.clip);
                    InvokeMethod();
                }
                break;
        }
    }

    // Like the engine's SendMessage: a parameterless method of any visibility on the script's type.
    private void InvokeMethod()
    {
        if (scriptWithMethodToInvoke == null || string.IsNullOrEmpty(methodToInvoke))
            return;
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (Type t = scriptWithMethodToInvoke.GetType(); t != null; t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(methodToInvoke, flags, null, Type.EmptyTypes, null);
            if (m == null)
                continue;
            try
            {
                m.Invoke(scriptWithMethodToInvoke, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return;
        }
        Debug.LogError("UIButton " + name + ": " + methodToInvoke + " has no receiver");
    }
}

public class UIListButton : UIButton, IUIListObject
{
}
