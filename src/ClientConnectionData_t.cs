using Steamworks;

/// <summary>
/// One player slot on the game server: whether it is in use, who holds it, and when data last came
/// from that player (Time.unscaledTime, for the time-out).
/// </summary>
public class ClientConnectionData_t
{
	public bool m_bActive;
	public CSteamID m_SteamIDUser;
	public float m_ulTickCountLastData;
	public string PersonaName { get { return SteamFriends.GetFriendPersonaName(m_SteamIDUser); } }

	public void Clear()
	{
		m_bActive = false;
		m_SteamIDUser = new CSteamID();
		m_ulTickCountLastData = 0;
	}

	public void CopyFrom(ClientConnectionData_t other)
	{
		m_bActive = other.m_bActive;
		m_SteamIDUser = other.m_SteamIDUser;
		m_ulTickCountLastData = other.m_ulTickCountLastData;
	}
}
