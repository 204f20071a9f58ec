/*
 * Stores a cell's eight neighbours in one byte, with one bit for each side or diagonal, and tests
 * such bytes against fixed patterns. JoinMaskWithBuilding narrows a mask using another byte or
 * that byte's complement. Each Check method returns whether its pattern matches. Many checks use
 * one idiom: XOR flips the bits that must be clear, AND keeps only the bits that matter, and
 * equality with the AND mask means every required bit is now set. The methods keep no state and
 * can be called in any order.
 */
using UnityEngine;

public static class Bitmask
{
	public const byte empty = 0;
	public const byte full = 255;
	/// <summary>
	/// Side bits use the low four bits and diagonal bits the high four, so any combination of the
	/// eight fits in one byte.
	/// </summary>
	public const byte N = 1;
	public const byte S = 2;
	public const byte W = 4;
	public const byte E = 8;
	public const byte NW = 16;
	public const byte NE = 32;
	public const byte SW = 64;
	public const byte SE = 128;
	public const byte NWE = (byte)(N | W | E);

	/// <summary>
	/// Side sets for the occlusion checks: each set names the sides that must be clear, and the
	/// other sides among N, S, W and E must be set.
	/// </summary>
	private const byte oNSWE = (byte)(N | S | W | E);
	private const byte oNWE = (byte)(N | W | E);
	private const byte oNSW = (byte)(N | S | W);
	private const byte oNSE = (byte)(N | S | E);
	private const byte oSWE = (byte)(W | S | E);
	private const byte oNW = (byte)(N | W);
	private const byte oNE = (byte)(N | E);
	private const byte oSW = (byte)(S | W);
	private const byte oSE = (byte)(S | E);

	/// <summary>
	/// Every bit except NW and NE, all of which CheckMiddle requires to be set.
	/// </summary>
	private const byte middle = (byte)(N | S | W | E | SE | SW);

	/// <summary>
	/// In each xor/and pair the xor bits must be clear and the bits found only in the and mask
	/// (here W and E) must be set. Bits outside the and mask are ignored.
	/// </summary>
	private const byte xorN = (byte)(N | NW | NE);
	private const byte andN = (byte)(xorN | W | E);

	private const byte xorS = (byte)(S | SW | SE);
	private const byte andS = (byte)(xorS | W | E);

	private const byte xorW = (byte)(W | NW | SW);
	private const byte andW = (byte)(xorW | N | S);

	private const byte xorE = (byte)(E | NE | SE);
	private const byte andE = (byte)(xorE | N | S);

	private const byte anyNW = (byte)(N | W | NW);
	private const byte equalNW = (byte)(S | E | SW);
	private const byte equalNWc = (byte)(S | E);

	private const byte anyNE = (byte)(N | E | NE);
	private const byte equalNE = (byte)(S | W | SE);
	private const byte equalNEc = (byte)(S | W);

	private const byte anySW = (byte)(S | W | SW);
	private const byte equalSW = (byte)(N | E | NW);
	private const byte equalSWc = (byte)(N | E);

	private const byte anySE = (byte)(S | E | SE);
	private const byte equalSE = (byte)(N | W | NE);
	private const byte equalSEc = (byte)(N | W);

	/// <summary>
	/// XOR with full minus one side gives full only when the input is exactly that single side bit.
	/// </summary>
	private const byte xorNWE = (byte)(full ^ S);
	private const byte anyNWE = (byte)(N | W | E | NW | NE);

	private const byte xorSWE = (byte)(full ^ N);
	private const byte anySWE = (byte)(S | W | E | SW | SE);

	private const byte xorNSW = (byte)(full ^ E);
	private const byte anyNSW = (byte)(N | S | W | NW | SW);

	private const byte xorNSE = (byte)(full ^ W);
	private const byte anyNSE = (byte)(N | S | E | NE | SE);

	private const byte ciNW = (byte)(W | SW);
	private const byte ciNE = (byte)(E | SE);
	private const byte ciSW = (byte)(S | SE);
	private const byte ciSE = (byte)(S | SW);

	private const byte firstBottomHalfW = (byte)(S | W | NW);
	private const byte xorSecondBottomHalfW = (byte)(N | W | NW);
	private const byte andSecondBottomHalfW = (byte)(xorSecondBottomHalfW | S);

	private const byte firstBottomHalfE = (byte)(S | E | NE);
	private const byte xorSecondBottomHalfE = (byte)(N | E | NE);
	private const byte andSecondBottomHalfE = (byte)(xorSecondBottomHalfE | S);

	private const byte xorFirstLeftHalfN = (byte)(N | NW);
	private const byte andFirstLeftHalfN = (byte)(xorFirstLeftHalfN | W | NE);
	private const byte xorSecondLeftHalfN = (byte)(N | E | NW | NE);
	private const byte andSecondLeftHalfN = (byte)(xorSecondLeftHalfN | W);
	private const byte andLeftHalfN_d = (byte)(N | W | NE);
	private const byte xorSecondLeftHalfN_d = (byte)(N | NE);

	private const byte xorFirstRightHalfN = (byte)(N | NE);
	private const byte andFirstRightHalfN = (byte)(xorFirstRightHalfN | E | NW);
	private const byte xorSecondRightHalfN = (byte)(N | W | NW | NE);
	private const byte andSecondRightHalfN = (byte)(xorSecondRightHalfN | E);
	private const byte andRightHalfN_d = (byte)(N | E | NW);
	private const byte xorSecondRightHalfN_d = (byte)(N | NW);

	/// <summary>
	/// When isBuilding is true, this keeps the mask bits that are also set in buildingBitmask.
	/// Otherwise the building byte is inverted first, so only mask bits absent from it survive.
	/// Example: mask 15, building 5, false gives 15 &amp; 250 = 10.
	/// </summary>
	public static byte JoinMaskWithBuilding(byte mask, byte buildingBitmask, bool isBuilding)
	{
		if (isBuilding == false)
		{
			buildingBitmask ^= full;
		}

		return (byte)(mask & buildingBitmask);
	}

	/// <summary>
	/// True when N, S, W and E are all clear; diagonals are ignored.
	/// </summary>
	public static bool CheckOcclusionNSWE(byte anyBitmask)
	{
		anyBitmask ^= oNSWE;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	/// <summary>
	/// The named sides must be clear and the unnamed side set, because XOR flips only the named
	/// bits before masking with all four sides.
	/// </summary>
	public static bool CheckOcclusionNWE(byte anyBitmask)
	{
		anyBitmask ^= oNWE;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	public static bool CheckOcclusionNSW(byte anyBitmask)
	{
		anyBitmask ^= oNSW;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	public static bool CheckOcclusionNSE(byte anyBitmask)
	{
		anyBitmask ^= oNSE;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	public static bool CheckOcclusionSWE(byte anyBitmask)
	{
		anyBitmask ^= oSWE;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	/// <summary>
	/// Example: anyBitmask S|E (10) gives 10 ^ 5 = 15, and 15 &amp; 15 = 15, so true. Adding N
	/// gives 11 ^ 5 = 14, so false.
	/// </summary>
	public static bool CheckOcclusionNW(byte anyBitmask)
	{
		anyBitmask ^= oNW;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	public static bool CheckOcclusionNE(byte anyBitmask)
	{
		anyBitmask ^= oNE;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	public static bool CheckOcclusionSW(byte anyBitmask)
	{
		anyBitmask ^= oSW;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}
	public static bool CheckOcclusionSE(byte anyBitmask)
	{
		anyBitmask ^= oSE;
		anyBitmask &= oNSWE;
		return anyBitmask == oNSWE;
	}

	/// <summary>
	/// NW and NE may hold any value.
	/// </summary>
	public static bool CheckMiddle(byte equalBitmask)
	{
		equalBitmask &= middle;
		return equalBitmask == middle;
	}
	/// <summary>
	/// N, NW and NE must be clear with W and E set; S, SW and SE are ignored. Example: S|W|E (14) ^
	/// 49 = 63, and 63 &amp; 61 = 61, so true.
	/// </summary>
	public static bool CheckN(byte equalBitmask)
	{
		equalBitmask ^= xorN;
		equalBitmask &= andN;
		return equalBitmask == andN;
	}
	public static bool CheckS(byte equalBitmask)
	{
		equalBitmask ^= xorS;
		equalBitmask &= andS;
		return equalBitmask == andS;
	}
	/// <summary>
	/// W, NW and SW must be clear with N and S set.
	/// </summary>
	public static bool CheckW(byte equalBitmask)
	{
		equalBitmask ^= xorW;
		equalBitmask &= andW;
		return equalBitmask == andW;
	}
	public static bool CheckE(byte equalBitmask)
	{
		equalBitmask ^= xorE;
		equalBitmask &= andE;
		return equalBitmask == andE;
	}
	/// <summary>
	/// equalBitmask must be exactly S, since only 2 ^ 253 reaches 255. anyBitmask must have N, W,
	/// E, NW and NE clear.
	/// </summary>
	public static bool CheckNWE(byte equalBitmask, byte anyBitmask)
	{
		equalBitmask ^= xorNWE;
		anyBitmask ^= anyNWE;
		anyBitmask &= anyNWE;
		return equalBitmask == full && anyBitmask == anyNWE;
	}
	/// <summary>
	/// equalBitmask must be exactly N, and S, W, E, SW and SE must be clear in anyBitmask.
	/// </summary>
	public static bool CheckSWE(byte equalBitmask, byte anyBitmask)
	{
		equalBitmask ^= xorSWE;
		anyBitmask ^= anySWE;
		anyBitmask &= anySWE;
		return equalBitmask == full && anyBitmask == anySWE;
	}
	public static bool CheckNSW(byte equalBitmask, byte anyBitmask)
	{
		equalBitmask ^= xorNSW;
		anyBitmask ^= anyNSW;
		anyBitmask &= anyNSW;
		return equalBitmask == full && anyBitmask == anyNSW;
	}
	public static bool CheckNSE(byte equalBitmask, byte anyBitmask)
	{
		equalBitmask ^= xorNSE;
		anyBitmask ^= anyNSE;
		anyBitmask &= anyNSE;
		return equalBitmask == full && anyBitmask == anyNSE;
	}
	/// <summary>
	/// Only a byte with every bit clear matches.
	/// </summary>
	public static bool CheckNSWE(byte equalBitmask)
	{
		return equalBitmask == empty;
	}
	/// <summary>
	/// True when N, W and NW are all clear.
	/// </summary>
	public static bool CheckForbiddenNW(byte anyBitmask)
	{
		anyBitmask ^= anyNW;
		anyBitmask &= anyNW;
		return anyBitmask == anyNW;
	}
	public static bool CheckForbiddenNE(byte anyBitmask)
	{
		anyBitmask ^= anyNE;
		anyBitmask &= anyNE;
		return anyBitmask == anyNE;
	}
	public static bool CheckForbiddenSW(byte anyBitmask)
	{
		anyBitmask ^= anySW;
		anyBitmask &= anySW;
		return anyBitmask == anySW;
	}
	public static bool CheckForbiddenSE(byte anyBitmask)
	{
		anyBitmask ^= anySE;
		anyBitmask &= anySE;
		return anyBitmask == anySE;
	}
	/// <summary>
	/// Requires S, E and SW to be set; other bits are ignored.
	/// </summary>
	public static bool CheckDiagonalNW(byte equalBitmask)
	{
		equalBitmask &= equalNW;
		return equalBitmask == equalNW;
	}
	/// <summary>
	/// W must be clear, SW set, and at least one of E or NE set. mask == (mask | x) holds exactly
	/// when every bit of x is already set.
	/// </summary>
	public static bool CheckDiagonalBorderNW(byte equalBitmask)
	{
		return equalBitmask != (equalBitmask | W) && equalBitmask == (equalBitmask | SW) && (equalBitmask == (equalBitmask | E) || equalBitmask == (equalBitmask | NE));
	}
	/// <summary>
	/// Mirror of the NW test: E clear, SE set, and W or NW set.
	/// </summary>
	public static bool CheckDiagonalBorderNE(byte equalBitmask)
	{
		return equalBitmask != (equalBitmask | E) && equalBitmask == (equalBitmask | SE) && (equalBitmask == (equalBitmask | W) || equalBitmask == (equalBitmask | NW));
	}
	public static bool CheckDiagonalNE(byte equalBitmask)
	{
		equalBitmask &= equalNE;
		return equalBitmask == equalNE;
	}
	public static bool CheckDiagonalSW(byte equalBitmask)
	{
		equalBitmask &= equalSW;
		return equalBitmask == equalSW;
	}
	public static bool CheckDiagonalSE(byte equalBitmask)
	{
		equalBitmask &= equalSE;
		return equalBitmask == equalSE;
	}
	/// <summary>
	/// Only S and E must be set, a looser test than CheckDiagonalNW, which also needs SW.
	/// </summary>
	public static bool CheckDiagonalConnectedNW(byte equalBitmask)
	{
		equalBitmask &= equalNWc;
		return equalBitmask == equalNWc;
	}
	public static bool CheckDiagonalConnectedNE(byte equalBitmask)
	{
		equalBitmask &= equalNEc;
		return equalBitmask == equalNEc;
	}
	public static bool CheckDiagonalConnectedSW(byte equalBitmask)
	{
		equalBitmask &= equalSWc;
		return equalBitmask == equalSWc;
	}
	public static bool CheckDiagonalConnectedSE(byte equalBitmask)
	{
		equalBitmask &= equalSEc;
		return equalBitmask == equalSEc;
	}

	/// <summary>
	/// W must be clear and SW set. CheckInternalCornerSW and CheckInternalCornerSE both need S
	/// clear, with SE or SW set respectively.
	/// </summary>
	public static bool CheckInternalCornerNW(byte equalBitmask)
	{
		equalBitmask ^= W;
		equalBitmask &= (byte)(SW | W);
		return equalBitmask == (byte)(SW | W);
	}
	public static bool CheckInternalCornerNE(byte equalBitmask)
	{
		equalBitmask ^= E;
		equalBitmask &= (byte)(SE | E);
		return equalBitmask == (byte)(SE | E);
	}
	public static bool CheckInternalCornerSW(byte equalBitmask)
	{
		equalBitmask ^= S;
		equalBitmask &= (byte)(SE | S);
		return equalBitmask == (byte)(SE | S);
	}
	public static bool CheckInternalCornerSE(byte equalBitmask)
	{
		equalBitmask ^= S;
		equalBitmask &= (byte)(SW | S);
		return equalBitmask == (byte)(SW | S);
	}
	/// <summary>
	/// The first test accepts W clear, S set and NW set; the second accepts W, N and NW clear with
	/// S set. Together they need W clear, S set, and either NW set or N clear. Example: S|NW (18) ^
	/// 4 = 22, and 22 &amp; 22 = 22, so the first test returns true.
	/// </summary>
	public static bool CheckBottomHalfW(byte equalBitmask)
	{
		if ((byte)((byte)(equalBitmask ^ W) & firstBottomHalfW) == firstBottomHalfW) return true;
		equalBitmask ^= xorSecondBottomHalfW;
		equalBitmask &= andSecondBottomHalfW;
		return equalBitmask == andSecondBottomHalfW;
	}
	/// <summary>
	/// East counterpart of CheckBottomHalfW: E clear, S set, and either NE set or N clear.
	/// </summary>
	public static bool CheckBottomHalfE(byte equalBitmask)
	{
		if ((byte)((byte)(equalBitmask ^ E) & firstBottomHalfE) == firstBottomHalfE) return true;
		equalBitmask ^= xorSecondBottomHalfE;
		equalBitmask &= andSecondBottomHalfE;
		return equalBitmask == andSecondBottomHalfE;
	}
	/// <summary>
	/// Requires N and NW clear and W set. The first branch then accepts NE set; the second accepts
	/// NE and E both clear.
	/// </summary>
	public static bool CheckLeftHalfN(byte equalBitmask)
	{
		if ((byte)((byte)(equalBitmask ^ xorFirstLeftHalfN) & andFirstLeftHalfN) == andFirstLeftHalfN) return true;
		equalBitmask ^= xorSecondLeftHalfN;
		equalBitmask &= andSecondLeftHalfN;
		return equalBitmask == andSecondLeftHalfN;
	}
	/// <summary>
	/// Both branches need N clear and W set, the first with NE set and the second with NE clear, so
	/// NE does not change the result.
	/// </summary>
	public static bool CheckLeftHalfN_diagonal(byte equalBitmask)
	{
		if ((byte)((byte)(equalBitmask ^ N) & andLeftHalfN_d) == andLeftHalfN_d) return true;
		equalBitmask ^= xorSecondLeftHalfN_d;
		equalBitmask &= andLeftHalfN_d;
		return equalBitmask == andLeftHalfN_d;
	}
	/// <summary>
	/// Mirror of the left test: true when N is clear and E is set, whatever NW holds.
	/// </summary>
	public static bool CheckRightHalfN_diagonal(byte equalBitmask)
	{
		if ((byte)((byte)(equalBitmask ^ N) & andRightHalfN_d) == andRightHalfN_d) return true;
		equalBitmask ^= xorSecondRightHalfN_d;
		equalBitmask &= andRightHalfN_d;
		return equalBitmask == andRightHalfN_d;
	}
	/// <summary>
	/// N and NE must be clear with E set. The first branch accepts NW set; the second needs NW and
	/// W both clear.
	/// </summary>
	public static bool CheckRightHalfN(byte equalBitmask)
	{
		if ((byte)((byte)(equalBitmask ^ xorFirstRightHalfN) & andFirstRightHalfN) == andFirstRightHalfN) return true;
		equalBitmask ^= xorSecondRightHalfN;
		equalBitmask &= andSecondRightHalfN;
		return equalBitmask == andSecondRightHalfN;
	}
}
