// Stand-in for the EZ GUI plug-in's SpriteText, for running the game's scripts outside the engine.
using UnityEngine;

public class SpriteText : MonoBehaviour
{
    public Color color = Color.white;
    private string text = "";

    // Setting the text sizes the renderer's bounds (0.3 wide per character), which scripts read
    // as the rendered width.
    public string Text
    {
        get { return text; }
        set
        {
            text = value ?? "";
            Renderer r = GetComponent<Renderer>();
            if (r == null)
                r = gameObject.AddComponent<Renderer>();
            Bounds b = r.bounds;
            b.size = new Vector3(0.3f * text.Length, b.size.y, b.size.z);
            r.bounds = b;
        }
    }

    public Color Color
    {
        get { return color; }
        set { color = value; }
    }
}
