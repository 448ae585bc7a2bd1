/*
 * Exposes a static facade for reading per-device key states, listing connected devices and
 * registering Unity objects for connection and key events. Every call forwards to the static
 * plugin when one is set. When no plugin is set, queries return false or an empty array and
 * registrations do nothing. The overloads without a device id pass -1 as the device id.
 */
using UnityEngine;

public class Gametel
{
	/// <summary>
	/// Shared backend for every static method; each method checks it for null before forwarding.
	/// </summary>
	static GametelPlugin plugin ;

	/// <summary>
	/// Key codes run from 0 to 11 and are passed as gametelKey; KEY_COUNT is one past the last
	/// code.
	/// </summary>
	public const int KEY_NAVIGATION_UP = 0;
	public const int KEY_NAVIGATION_DOWN = 1;
	public const int KEY_NAVIGATION_LEFT = 2;
	public const int KEY_NAVIGATION_RIGHT = 3;
	public const int KEY_TRIGGER_LEFT = 4;
	public const int KEY_TRIGGER_RIGHT = 5;
	public const int KEY_SELECT = 6;
	public const int KEY_START = 7;
	public const int KEY_ACTION_UP = 8;
	public const int KEY_ACTION_DOWN = 9;
	public const int KEY_ACTION_LEFT = 10;
	public const int KEY_ACTION_RIGHT = 11;
	public const int KEY_COUNT = 12;
	
	/// <summary>
	/// Returns the plugin's held state for the key on deviceId, or false when no plugin is set.
	/// </summary>
	public static bool GetKey (int deviceId, int gametelKey)
	{
		if(plugin != null)
		{
			return plugin.GetKey(deviceId, gametelKey);
		}
		return false;
	}
	
	public static bool GetKeyUp (int deviceId, int gametelKey)
	{
		if(plugin != null)
		{
			return plugin.GetKeyUp(deviceId, gametelKey);
		}
		return false;
	}
	
	public static bool GetKeyDown (int deviceId, int gametelKey)
	{
		if(plugin != null)
		{
			return plugin.GetKeyDown(deviceId, gametelKey);
		}
		return false;
	}
	
	/// <summary>
	/// Same as the device overload, with -1 as the device id.
	/// </summary>
	public static bool GetKey (int gametelKey)
	{
		return GetKey(-1, gametelKey);
	}
	
	public static bool GetKeyUp (int gametelKey)
	{
		return GetKeyUp(-1, gametelKey);
	}
	
	public static bool GetKeyDown (int gametelKey)
	{
		return GetKeyDown(-1, gametelKey);
	}
	
	/// <summary>
	/// Returns a new zero-length array when no plugin is set, so callers can loop over the result
	/// without a null check.
	/// </summary>
	public static int[] GetConnectedDevices()
	{
		if(plugin != null)
		{
			return plugin.GetConnectedDevices();
		}
		return new int[0];
	}
	
	/// <summary>
	/// Passes the Unity object name to the plugin; with no plugin set the registration is dropped.
	/// </summary>
	public static void RegisterConnectionEvent (string unityObject)
	{
		if(plugin != null)
		{
			plugin.RegisterConnectionEvent(unityObject);
		}
	}
	
	public static void UnregisterConnectionEvent (string unityObject)
	{
		if(plugin != null)
		{
			plugin.UnregisterConnectionEvent(unityObject);
		}
	}
	
	public static void RegisterKeyEvent (string unityObject)
	{
		if(plugin != null)
		{
			plugin.RegisterKeyEvent(unityObject);
		}
	}
	
	public static void UnregisterKeyEvent (string unityObject)
	{
		if(plugin != null)
		{
			plugin.UnregisterKeyEvent(unityObject);
		}
	}

	// base class for Gametel sdk interaction
	abstract class GametelPlugin {

		public abstract bool GetKey (int deviceId, int gametelKey);

		public abstract bool GetKeyUp (int deviceId, int gametelKey);

		public abstract bool GetKeyDown (int deviceId, int gametelKey);

		public abstract int[] GetConnectedDevices ();

		public abstract void RegisterConnectionEvent (string unityObject);

		public abstract void UnregisterConnectionEvent (string unityObject);
	
		public abstract void RegisterKeyEvent (string unityObject);
	
		public abstract void UnregisterKeyEvent (string unityObject);
	}
}
