// Stand-in for the EZ GUI plug-in's UIScrollList and EZAnimation, for running the game's scripts
// outside the engine.
using System.Collections.Generic;
using UnityEngine;

public class EZAnimation
{
    public enum EASING_TYPE { Default, Linear, QuadraticIn, QuadraticOut, QuadraticInOut }
}

public class UIScrollList : MonoBehaviour
{
    // Filled by the host.
    public List<IUIListObject> items = new List<IUIListObject>();
    // The item last scrolled to.
    public IUIListObject scrolledToItem;

    public IUIListObject GetItem(int index)
    {
        if (index < 0 || index >= items.Count)
            return null;
        return items[index];
    }

    public void ScrollToItem(IUIListObject item, float scrollTime, EZAnimation.EASING_TYPE easing)
    {
        scrolledToItem = item;
    }
}
