// Stand-in for the TeamUtility.IO input plug-in (InputAdapter, InputManager, InputDevice), for
// running the game's scripts outside the engine.
using System;
using UnityEngine;

namespace TeamUtility.IO
{
    public enum InputDevice { KeyboardAndMouse, Joystick }

    public class InputAdapter : MonoBehaviour
    {
        private static InputAdapter s_instance;

        // The scene's adapter; one is made on a new object if the scene has none.
        public static InputAdapter Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = FindObjectOfType<InputAdapter>();
                if (s_instance == null)
                    s_instance = new GameObject("InputAdapter").AddComponent<InputAdapter>();
                return s_instance;
            }
        }

        public event Action<InputDevice> InputDeviceChanged;

        // Host-settable.
        public bool JoystickPluged { get; set; }

        private InputDevice device = InputDevice.KeyboardAndMouse;

        void Awake()
        {
            s_instance = this;
        }

        public static bool IsUsingJoystick()
        {
            return Instance.device == InputDevice.Joystick;
        }

        public string GetNameId(string name, int player)
        {
            return name + "_P" + player;
        }

        // Host: switch the current device; the event is raised only on a change.
        public void SetDevice(InputDevice newDevice)
        {
            if (newDevice == device)
                return;
            device = newDevice;
            if (InputDeviceChanged != null)
                InputDeviceChanged(newDevice);
        }
    }

    public static class InputManager
    {
        public static bool GetButtonDown(string name) { return Input.GetButtonDown(name); }
        public static bool GetButtonUp(string name) { return Input.GetButtonUp(name); }
        public static bool GetButton(string name) { return Input.GetButton(name); }
        public static float GetAxisRaw(string name) { return Input.GetAxisRaw(name); }
        public static float GetAxis(string name) { return Input.GetAxis(name); }
    }
}
