namespace RiseQuest
{
	/// <summary>
	/// Type of a quest variable. Stored as a byte and used as the editor's dropdown index.
	/// </summary>
	public enum VariableType : byte
	{
		String,
		Bool,
		Int,
		Float,
	}
}
