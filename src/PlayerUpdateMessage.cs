using System.IO;

/// <summary>
/// A player's hits since the last update (direction 1 = left, 0 = right, and strength, one per
/// hit), its energy, and who died (a PlayerId value; 2 = nobody). Each array goes as an Int32
/// count and its bytes.
/// </summary>
public class PlayerUpdateMessage : BaseServerMessage
{
	public byte[] directions;
	public byte[] strengths;
	public float energy;
	public byte diedPlayerId = 2;

	public PlayerUpdateMessage() : base(TimbermanNetworkMessage.PlayerUpdate)
	{
	}

	public PlayerUpdateMessage(byte[] directions, byte[] strengths, float energy, byte diedPlayerId = 2) : base(TimbermanNetworkMessage.PlayerUpdate)
	{
		this.directions = directions;
		this.strengths = strengths;
		this.energy = energy;
		this.diedPlayerId = diedPlayerId;
	}

	protected override void WriteFields(BinaryWriter writer)
	{
		WriteArray(writer, directions);
		WriteArray(writer, strengths);
		writer.Write(energy);
		writer.Write(diedPlayerId);
	}

	protected override void ReadFields(BinaryReader reader)
	{
		directions = reader.ReadBytes(reader.ReadInt32());
		strengths = reader.ReadBytes(reader.ReadInt32());
		energy = reader.ReadSingle();
		diedPlayerId = reader.ReadByte();
	}

	static void WriteArray(BinaryWriter writer, byte[] array)
	{
		if (array == null)
			array = new byte[0];
		writer.Write(array.Length);
		writer.Write(array);
	}
}
