// Stand-in for the EZ GUI plug-in's UIPanel, for running the game's scripts outside the engine.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    public void BringIn()
    {
        gameObject.SetActive(true);
    }

    public void Dismiss()
    {
        gameObject.SetActive(false);
    }
}
