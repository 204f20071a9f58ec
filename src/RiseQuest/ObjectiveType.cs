namespace RiseQuest
{
	/// <summary>
	/// Kind of a quest objective. Stored as a byte and used as the editor's dropdown index, so the
	/// order must not change.
	/// </summary>
	public enum ObjectiveType : byte
	{
		Collect,
		Deliver,
		Kill,
		Event,
		Int,
		Boolean,
	}
}
