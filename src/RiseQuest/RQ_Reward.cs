/*
 * Reads one reward from the binary stream: a type byte, quantity, item ID, name and objective ID,
 * in that order.
 */
using System.IO;

namespace RiseQuest
{
	/// <summary>
	/// Represents a reward in the game.
	/// </summary>
	public struct RQ_Reward
	{
		public RewardType type;
		public int quantity;
		public int itemID;
		public string name;
		public string objectiveID;

		public static RQ_Reward Deserialize(BinaryReader reader)
		{
			return new RQ_Reward()
			{
				type = (RewardType)reader.ReadByte(),
				quantity = reader.ReadInt32(),
				itemID = reader.ReadInt32(),
				name = reader.ReadString(),
				objectiveID = reader.ReadString(),
			};
		}
	}
}
