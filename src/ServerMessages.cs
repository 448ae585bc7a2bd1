using System.IO;

/// <summary>
/// Client asks the server to check its auth ticket: the token as a UInt32 length and its bytes.
/// </summary>
public class MsgClientBeginAuthentication_t : BaseMsgServer
{
	byte[] token = new byte[0];

	public MsgClientBeginAuthentication_t() : base(EMessage.k_EMsgClientBeginAuthentication) { }

	public void SetToken(byte[] token) { this.token = token ?? new byte[0]; }
	public byte[] GetTokenPtr() { return token; }
	public uint GetTokenLen() { return (uint)token.Length; }

	protected override void WriteFields(BinaryWriter writer)
	{
		writer.Write((uint)token.Length);
		writer.Write(token);
	}

	protected override void ReadFields(BinaryReader reader)
	{
		token = reader.ReadBytes((int)reader.ReadUInt32());
	}
}

/// <summary>
/// Client's update: its position on the server (UInt32), which must be its own slot.
/// </summary>
public class MsgClientSendLocalUpdate_t : BaseMsgServer
{
	uint shipPosition;

	public MsgClientSendLocalUpdate_t() : base(EMessage.k_EMsgClientSendLocalUpdate) { }

	public void SetShipPosition(uint position) { shipPosition = position; }
	public uint GetShipPosition() { return shipPosition; }

	protected override void WriteFields(BinaryWriter writer) { writer.Write(shipPosition); }
	protected override void ReadFields(BinaryReader reader) { shipPosition = reader.ReadUInt32(); }
}

/// <summary>
/// Server's answer to a connection: its Steam ID (UInt64), whether it is secure (one byte) and its
/// name (a length-prefixed UTF-8 string).
/// </summary>
public class MsgServerSendInfo_t : BaseMsgServer
{
	ulong steamIDServer;
	bool secure;
	string serverName = "";

	public MsgServerSendInfo_t() : base(EMessage.k_EMsgServerSendInfo) { }

	public void SetSteamIDServer(ulong steamID) { steamIDServer = steamID; }
	public ulong GetSteamIDServer() { return steamIDServer; }
	public void SetSecure(bool secure) { this.secure = secure; }
	public bool GetSecure() { return secure; }
	public void SetServerName(string name) { serverName = name ?? ""; }
	public string GetServerName() { return serverName; }

	protected override void WriteFields(BinaryWriter writer)
	{
		writer.Write(steamIDServer);
		writer.Write(secure);
		writer.Write(serverName);
	}

	protected override void ReadFields(BinaryReader reader)
	{
		steamIDServer = reader.ReadUInt64();
		secure = reader.ReadBoolean();
		serverName = reader.ReadString();
	}
}

/// <summary>
/// Server accepted the client: the position (UInt32) the client has to send in its updates.
/// </summary>
public class MsgServerPassAuthentication_t : BaseMsgServer
{
	uint playerPosition;

	public MsgServerPassAuthentication_t() : base(EMessage.k_EMsgServerPassAuthentication) { }

	public void SetPlayerPosition(uint position) { playerPosition = position; }
	public uint GetPlayerPosition() { return playerPosition; }

	protected override void WriteFields(BinaryWriter writer) { writer.Write(playerPosition); }
	protected override void ReadFields(BinaryReader reader) { playerPosition = reader.ReadUInt32(); }
}

/// <summary>
/// Server refused the client (full, or its ticket failed). Id only.
/// </summary>
public class MsgServerFailAuthentication_t : BaseMsgServer
{
	public MsgServerFailAuthentication_t() : base(EMessage.k_EMsgServerFailAuthentication) { }
}

/// <summary>
/// Server's answer to a client ping. Id only.
/// </summary>
public class MsgServerPingResponse_t : BaseMsgServer
{
	public MsgServerPingResponse_t() : base(EMessage.k_EMsgServerPingResponse) { }
}

/// <summary>
/// Server's periodic world update to the authenticated clients. Id only.
/// </summary>
public class MsgServerUpdateWorld_t : BaseMsgServer
{
	public MsgServerUpdateWorld_t() : base(EMessage.k_EMsgServerUpdateWorld) { }
}

/// <summary>
/// Server is shutting down. Id only.
/// </summary>
public class MsgServerExiting_t : BaseMsgServer
{
	public MsgServerExiting_t() : base(EMessage.k_EMsgServerExiting) { }
}

/// <summary>
/// A player's auth ticket sent to the other player: the sender's Steam ID (UInt64), then the token
/// as a UInt32 length and its bytes.
/// </summary>
public class MsgP2PSendingTicket_t : BaseMsgServer
{
	ulong steamID;
	byte[] token = new byte[0];

	public MsgP2PSendingTicket_t() : base(EMessage.k_EMsgP2PSendingTicket) { }

	public MsgP2PSendingTicket_t SetToken(byte[] token) { this.token = token ?? new byte[0]; return this; }
	public MsgP2PSendingTicket_t SetSteamID(ulong steamID) { this.steamID = steamID; return this; }
	public ulong GetSteamID() { return steamID; }
	public uint GetTokenLen() { return (uint)token.Length; }
	public byte[] GetTokenPtr() { return token; }

	protected override void WriteFields(BinaryWriter writer)
	{
		writer.Write(steamID);
		writer.Write((uint)token.Length);
		writer.Write(token);
	}

	protected override void ReadFields(BinaryReader reader)
	{
		steamID = reader.ReadUInt64();
		token = reader.ReadBytes((int)reader.ReadUInt32());
	}
}
