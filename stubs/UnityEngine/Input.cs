// Stand-in for the engine's Input API (UnityEngine), for running the game's scripts outside the
// engine. The host sets buttons, axes, mouse buttons and the mouse position; a press or release
// set between frames is seen as an edge during the next Host.Frame() and cleared at its end.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>();
        static readonly HashSet<string> down = new HashSet<string>();
        static readonly HashSet<string> up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; set; }

        // Host side.
        public static void SetButton(string buttonName, bool isDown) { Set(buttonName, isDown); }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        public static void SetMouseButton(int button, bool isDown) { Set(MouseKey(button), isDown); }

        // Script side.
        public static bool GetButton(string buttonName) { return held.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return up.Contains(buttonName); }

        public static float GetAxis(string axisName)
        {
            float value;
            return axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        public static bool GetMouseButtonDown(int button) { return down.Contains(MouseKey(button)); }

        static string MouseKey(int button) { return "\0mouse" + button; }

        static void Set(string key, bool isDown)
        {
            if (isDown && held.Add(key)) down.Add(key);
            else if (!isDown && held.Remove(key)) up.Add(key);
        }

        internal static void ClearEdges()
        {
            down.Clear();
            up.Clear();
        }

        internal static void Reset()
        {
            held.Clear();
            ClearEdges();
            axes.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
