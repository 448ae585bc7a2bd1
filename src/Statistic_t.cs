/*
 * Holds one Steam user or global statistic and mirrors it between local fields and the Steamworks
 * API. SetStat writes only per-user Int or Float stats, rounding floats for Int ones; GetStat
 * reads the field matching statType, zeroing it on failure and logging when Platform.Current
 * allows debug output.
 */
using UnityEngine;
using System;

public class Statistic_t
{
	public enum StatType
	{
		Int,
		Float,
		GlobalInt,
		GlobalFloat,
	}

    /// <summary>
    /// Constructor for an int or float stat.
    /// </summary>
    public Statistic_t(StatType statType, StatisticID statID) : this(statType, statID, statID.ToString())
    {
    }

    /// <summary>
    /// Constructor for an int or float stat.
    /// </summary>
    public Statistic_t(StatType statType, StatisticID statID, string name)
	{
		// The shorter constructor passes statID.ToString() here, so the enum member name is used
		// as the Steam stat name; all four value fields start at zero.
		this.id = statID;
		this.statName = name;
		this.statType = statType;
		this.floatValue = 0;
		this.doubleValue = 0;
		this.intValue = 0;
		this.longValue = 0;
	}
	
	public bool SetStat(int value)
	{
		// Only Int and Float stats are written; global types fall through to the warning and
		// false, and the local value is stored before Steam is called, so it changes even if that
		// call fails.
		switch (statType)
		{
		case StatType.Int:
			intValue = value;
			return Steamworks.SteamUserStats.SetStat(statName, intValue);
		case StatType.Float:
			floatValue = value;
			return Steamworks.SteamUserStats.SetStat(statName, floatValue);
		}
		Debug.LogWarning("Trying to set global statistic " + id);
		return false;
	}

	public bool SetStat(float value)
	{
		switch (statType)
		{
		case StatType.Int:
			// Mathf.RoundToInt rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
			intValue = Mathf.RoundToInt(value);
			return Steamworks.SteamUserStats.SetStat(statName, intValue);
		case StatType.Float:
			floatValue = value;
			return Steamworks.SteamUserStats.SetStat(statName, floatValue);
		}
		Debug.LogWarning("Trying to set global statistic " + id);
		return false;
	}
	
	/// <summary>
	/// Returns whether Steam supplied the value; per-user types fill intValue or floatValue, while
	/// global types fill longValue or doubleValue.
	/// </summary>
	public bool GetStat()
	{
		bool success = false;
		switch (statType)
		{
		case StatType.Int:
			success = Steamworks.SteamUserStats.GetStat(statName, out intValue);
			if (!success)
			{
				// Resets to zero so a failed read leaves a defined value instead of whatever the
				// out argument received.
				intValue = 0;
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Stat receive failed: {0}", id));
			}
			else
			{
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Stat received: {0}, value {1}", id, intValue));
			}
			break;
			
		case StatType.Float:
			success = Steamworks.SteamUserStats.GetStat(statName, out floatValue);
			if (!success)
			{
				floatValue = 0;
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Stat receive failed: {0}", id));
			}
			else
			{
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Stat received: {0}, value {1}", id, floatValue));
			}
			break;

		case StatType.GlobalInt:
			success = Steamworks.SteamUserStats.GetGlobalStat(statName, out longValue);
			if (!success)
			{
				longValue = 0;
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Global stat receive failed: {0}", id));
			}
			else
			{
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Global stat received: {0}, value {1}", id, longValue));
			}
			break;
			
		case StatType.GlobalFloat:
			success = Steamworks.SteamUserStats.GetGlobalStat(statName, out doubleValue);
			if (!success)
			{
				doubleValue = 0;
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Global stat receive failed: {0}", id));
			}
			else
			{
				if (Platform.Current.AllowDebug)
					Debug.Log(string.Format("Global stat received: {0}, value {1}", id, doubleValue));
			}
			break;
		}
		
		return success;
	}
	
	public StatisticID id;			    // unique index for in-game lookup.
	public StatType statType;			// Type of statistic.
	public string statName;		        // Name of the Stat, as defined in Steam.
	/// <summary>
	/// Only the field matching statType is ever updated; the other three stay at zero.
	/// </summary>
	public float floatValue;			// Local storage for float stats.
	public double doubleValue;			// Local storage for float stats.
	public int intValue;				// Local storage for int stats.
	public long longValue;				// Local storage for int stats.
}
