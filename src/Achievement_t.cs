using UnityEngine;

using Achievement;

public class Achievement_t
{
	/// <summary>
	/// id is the in-game enum key, while achievementID is the string name sent to the stats
	/// service.
	/// </summary>
	public Achievement_t(AchievementID id, string achievementID, string name, string desc)
	{
		m_eId = id;
		m_strAchievementID = achievementID;
		m_strName = name;
		m_strDescription = desc;
		// Starts unachieved; callers set this once the unlock state is known.
		m_bAchieved = false;
	}

	public AchievementID m_eId;			// Unique ID for the Achievement

	public string m_strAchievementID;   // The "API Name Progress Stat" used to uniquely identify the achievement.
	public string m_strName;			// Name for the Achievement
	public string m_strDescription;		// Description of the Achievement
	public bool m_bAchieved;			// Have we obtained the Achievement?
}
