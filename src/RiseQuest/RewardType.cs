namespace RiseQuest
{
	/// <summary>
	/// Kind of a stage reward. Stored as a byte and used as the editor's dropdown index.
	/// </summary>
	public enum RewardType : byte
	{
		Item,
		Int,
	}
}
