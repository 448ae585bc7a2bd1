using System;
using System.IO;

/// <summary>
/// Base of the game server protocol messages: the Int32 EMessage id first, in machine byte order
/// (the server reads it with BitConverter.ToInt32), then the fields a subclass writes.
/// </summary>
public class BaseMsgServer
{
	protected EMessage eMessage;

	protected BaseMsgServer(EMessage eMessage)
	{
		this.eMessage = eMessage;
	}

	public byte[] ToBytes()
	{
		using (var stream = new MemoryStream())
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write(BitConverter.GetBytes((int)eMessage));
			WriteFields(writer);
			writer.Flush();
			return stream.ToArray();
		}
	}

	public static T ReadMessage<T>(byte[] bytes) where T : BaseMsgServer, new()
	{
		var msg = new T();
		msg.eMessage = (EMessage)BitConverter.ToInt32(bytes, 0);
		using (var reader = new BinaryReader(new MemoryStream(bytes, 4, bytes.Length - 4)))
		{
			msg.ReadFields(reader);
		}
		return msg;
	}

	/// <summary>
	/// Subclasses write and read their fields after the id, in the same order.
	/// </summary>
	protected virtual void WriteFields(BinaryWriter writer)
	{
	}

	protected virtual void ReadFields(BinaryReader reader)
	{
	}
}
