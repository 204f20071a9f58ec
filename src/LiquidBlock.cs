/// <summary>
/// Pairs a liquid type with an unsigned 16-bit mass, 0 to 65535.
/// </summary>
public struct LiquidBlock
{
	public LiquidID id;

	public ushort mass;

	public LiquidBlock(LiquidID id, ushort mass)
	{
		this.id = id;
		this.mass = mass;
	}
}
