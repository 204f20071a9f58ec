using System.IO;

namespace RiseQuest
{
	/// <summary>
	/// Represents a variable in the game.
	/// </summary>
	public struct RQ_Variable
	{
		/// <summary>
		/// The variable type.
		/// </summary>
		public VariableType type;

		/// <summary>
		/// The variable name.
		/// </summary>
		public string name;

		/// <summary>
		/// The variable value.
		/// </summary>
		public string value;

		/// <summary>
		/// Reads a type byte, then the name and value strings; the writer must emit them in the
		/// same order.
		/// </summary>
		public static RQ_Variable Deserialize(BinaryReader reader)
		{
			return new RQ_Variable()
			{
				type = (VariableType)reader.ReadByte(),
				name = reader.ReadString(),
				value = reader.ReadString(),
			};
		}
	}
}
