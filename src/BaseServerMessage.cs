using System.IO;

/// <summary>
/// A P2P game message between the two players: the id byte first, then the fields a subclass
/// writes. A bare BaseServerMessage is just the id (Connect, Ping, StartGame, Ready).
/// </summary>
public class BaseServerMessage
{
	protected TimbermanNetworkMessage id;

	public BaseServerMessage(TimbermanNetworkMessage id)
	{
		this.id = id;
	}

	public virtual byte[] ToBytes()
	{
		using (var stream = new MemoryStream())
		using (var writer = new BinaryWriter(stream))
		{
			writer.Write((byte)id);
			WriteFields(writer);
			writer.Flush();
			return stream.ToArray();
		}
	}

	public static T ReadMessage<T>(byte[] bytes) where T : BaseServerMessage, new()
	{
		var msg = new T();
		using (var reader = new BinaryReader(new MemoryStream(bytes)))
		{
			msg.id = (TimbermanNetworkMessage)reader.ReadByte();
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
