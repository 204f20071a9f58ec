/*
 * Names sixteen flags in a ushort: four side bits, then groups of four ce, ci and h bits, plus
 * constants that combine ce bits. The static predicates test which flags a mask holds and keep no
 * state.
 */
using UnityEngine;

public static class BitmaskSides
{
	public const ushort N = 1;
	public const ushort S = 2;
	public const ushort W = 4;
	public const ushort E = 8;
	public const ushort ceNW = 16;
	public const ushort ceNE = 32;
	public const ushort ceSW = 64;
	public const ushort ceSE = 128;
	public const ushort ciNW = 256;
	public const ushort ciNE = 512;
	public const ushort ciSW = 1024;
	public const ushort ciSE = 2048;
	public const ushort hN = 4096;
	public const ushort hS = 8192;
	public const ushort hW = 16384;
	public const ushort hE = 32768;

	public const ushort check_sides = N | S | W | E;
	public const ushort check_ce = ceNW | ceNE | ceSW | ceSE;

	public const ushort ceN = (ushort)(ceNW | ceNE);
	public const ushort ceS = (ushort)(ceSW | ceSE);
	public const ushort ceW = (ushort)(ceNW | ceSW);
	public const ushort ceE = (ushort)(ceNE | ceSE);
	public const ushort ceNW_SE = (ushort)(ceNW | ceSE);
	public const ushort ceNE_SW = (ushort)(ceNE | ceSW);
	public const ushort minus_ceNW = (ushort)(ceNE | ceSW | ceSE);
	public const ushort minus_ceNE = (ushort)(ceNW | ceSW | ceSE);
	public const ushort minus_ceSW = (ushort)(ceNW | ceNE | ceSE);
	public const ushort minus_ceSE = (ushort)(ceNW | ceNE | ceSW);

	/// <summary>
	/// True only when all four side bits are clear. XOR turns cleared bits into set ones before
	/// masking.
	/// </summary>
	public static bool CheckNotNormalSides(ushort mask) {
		mask ^= check_sides;
		mask &= check_sides;
		return mask == check_sides;
	}
	public static bool CheckNotExternalCorners(ushort mask) {
		mask ^= check_ce;
		mask &= check_ce;
		return mask == check_ce;
	}
	/// <summary>
	/// mask == (mask | x) holds when every bit of x is already set, here all four ce bits.
	/// </summary>
	public static bool CheckAllExternalCorners(ushort mask) 
	{
		return mask == (mask | check_ce);
	}
	/// <summary>
	/// True when ceSW and ciSE are both clear; CheckRightS2 returns exactly the negation of this.
	/// </summary>
	public static bool CheckLeftS (ushort mask)
	{
		return mask != (mask | ceSW) && mask != (mask | ciSE);
	}
	public static bool CheckLeftS2 (ushort mask)
	{
		return mask == (mask | ciSW) || mask == (mask | ceSE);
	}
	/// <summary>
	/// True when ceSE and ciSW are both clear; CheckLeftS2 is exactly its negation.
	/// </summary>
	public static bool CheckRightS (ushort mask)
	{
		return mask != (mask | ceSE) && mask != (mask | ciSW);
	}
	public static bool CheckRightS2 (ushort mask)
	{
		return mask == (mask | ciSE) || mask == (mask | ceSW);
	}
}
