/*
 * Captures the full screen into a temporary RGB texture inside a coroutine started by
 * shareResultImage, then destroys that texture.
 */
using UnityEngine;
using System.Collections;

public class SocialHandler : MonoBehaviour
{
    public void shareResultImage(string caption, string mess)
    {
        Debug.Log("Sharing image!");
        StartCoroutine(PostScreenShot(caption, mess));
    }

    IEnumerator PostScreenShot(string caption, string content)
    {
        // The frame must finish rendering before ReadPixels can copy it from the screen.
        yield return new WaitForEndOfFrame();
        int width = Screen.width;
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        Destroy(tex);
    }
}
