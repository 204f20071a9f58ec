/*
 * Holds, as an editable asset, the UV variants for the pieces of a masked block, plus four flags
 * for its optional piece groups. tC is a single UV; every other piece is an array of variants,
 * read through a matching Random_ method that passes the array and a seed to Utils.RandomArray.
 * RemoveAt deletes a variant by field name, and RecheckFlags then clears any flag whose group is
 * empty. ResetUvs clears everything.
 */
using System.Reflection;
using UnityEngine;

[CreateAssetMenu(order = 200)]
public class BlockMask : ScriptableObject
{
	/// <summary>
	/// tC has no Random_ method, and ResetUvs sets it to default(UV) rather than to an empty array.
	/// </summary>
	public UV tC;
	public UV[] tN = new UV[0];
	public UV[] tS = new UV[0];
	public UV[] tW = new UV[0];
	public UV[] tE = new UV[0];
	public UV[] ciSE = new UV[0];
	public UV[] ciSW = new UV[0];
	public UV[] ciNE = new UV[0];
	public UV[] ciNW = new UV[0];
	public UV[] ceNW = new UV[0];
	public UV[] ceNE = new UV[0];
	public UV[] ceSW = new UV[0];
	public UV[] ceSE = new UV[0];
	/// <summary>
	/// Each flag is declared just before the arrays it covers. Nothing in this class sets a flag to
	/// true.
	/// </summary>
	public bool hasDiagonals;
	public UV[] dNW = new UV[0];
	public UV[] dNE = new UV[0];
	public UV[] dSW = new UV[0];
	public UV[] dSE = new UV[0];
	public bool hasConnectedDiagonals;
	public UV[] dcNW = new UV[0];
	public UV[] dcNE = new UV[0];
	public UV[] dcSW = new UV[0];
	public UV[] dcSE = new UV[0];
	public bool hasThreeSideEnds;
	public UV[] tNWE = new UV[0];
	public UV[] tSWE = new UV[0];
	public UV[] tNSW = new UV[0];
	public UV[] tNSE = new UV[0];
	public bool hasIsolatedBlock;
	public UV[] tNSWE = new UV[0];

	public UV Random_tN(int seed)
	{
		return Utils.RandomArray(tN, seed);
	}

	public UV Random_tS(int seed)
	{
		return Utils.RandomArray(tS, seed);
	}

	public UV Random_tW(int seed)
	{
		return Utils.RandomArray(tW, seed);
	}

	public UV Random_tE(int seed)
	{
		return Utils.RandomArray(tE, seed);
	}

	public UV Random_dNW(int seed)
	{
		return Utils.RandomArray(dNW, seed);
	}

	public UV Random_dNE(int seed)
	{
		return Utils.RandomArray(dNE, seed);
	}

	public UV Random_dSW(int seed)
	{
		return Utils.RandomArray(dSW, seed);
	}

	public UV Random_dSE(int seed)
	{
		return Utils.RandomArray(dSE, seed);
	}

	public UV Random_dcNW(int seed)
	{
		return Utils.RandomArray(dcNW, seed);
	}

	public UV Random_dcNE(int seed)
	{
		return Utils.RandomArray(dcNE, seed);
	}

	public UV Random_dcSW(int seed)
	{
		return Utils.RandomArray(dcSW, seed);
	}

	public UV Random_dcSE(int seed)
	{
		return Utils.RandomArray(dcSE, seed);
	}

	public UV Random_ciSE(int seed)
	{
		return Utils.RandomArray(ciSE, seed);
	}

	public UV Random_ciSW(int seed)
	{
		return Utils.RandomArray(ciSW, seed);
	}

	public UV Random_ciNE(int seed)
	{
		return Utils.RandomArray(ciNE, seed);
	}

	public UV Random_ciNW(int seed)
	{
		return Utils.RandomArray(ciNW, seed);
	}

	public UV Random_ceNW(int seed)
	{
		return Utils.RandomArray(ceNW, seed);
	}

	public UV Random_ceNE(int seed)
	{
		return Utils.RandomArray(ceNE, seed);
	}

	public UV Random_ceSW(int seed)
	{
		return Utils.RandomArray(ceSW, seed);
	}

	public UV Random_ceSE(int seed)
	{
		return Utils.RandomArray(ceSE, seed);
	}

	public UV Random_tNWE(int seed)
	{
		return Utils.RandomArray(tNWE, seed);
	}

	public UV Random_tSWE(int seed)
	{
		return Utils.RandomArray(tSWE, seed);
	}

	public UV Random_tNSW(int seed)
	{
		return Utils.RandomArray(tNSW, seed);
	}

	public UV Random_tNSE(int seed)
	{
		return Utils.RandomArray(tNSE, seed);
	}

	public UV Random_tNSWE(int seed)
	{
		return Utils.RandomArray(tNSWE, seed);
	}

	/// <summary>
	/// Empties every array and clears all four flags.
	/// </summary>
	public void ResetUvs()
	{
		tC = default(UV);
		tN = new UV[0];
		tS = new UV[0];
		tW = new UV[0];
		tE = new UV[0];
		ciSE = new UV[0];
		ciSW = new UV[0];
		ciNE = new UV[0];
		ciNW = new UV[0];
		ceSE = new UV[0];
		ceSW = new UV[0];
		ceNE = new UV[0];
		ceNW = new UV[0];
		hasDiagonals = false;
		dNW = new UV[0];
		dNE = new UV[0];
		dSW = new UV[0];
		dSE = new UV[0];
		hasConnectedDiagonals = false;
		dcNW = new UV[0];
		dcNE = new UV[0];
		dcSW = new UV[0];
		dcSE = new UV[0];
		hasThreeSideEnds = false;
		tNWE = new UV[0];
		tSWE = new UV[0];
		tNSW = new UV[0];
		tNSE = new UV[0];
		hasIsolatedBlock = false;
		tNSWE = new UV[0];
	}

	/// <summary>
	/// Follows the same reflection path as BlockBorder.RemoveAt: name must be the exact public UV[]
	/// field, e.g. "dcSE". Passing "tC" fails the cast, because that field is a single UV.
	/// </summary>
	public UV[] RemoveAt(string name, int index)
	{
		FieldInfo field = typeof(BlockMask).GetField(name);
		UV[] array = (UV[])field.GetValue(this);
		Utils.ArrayRemoveAt(ref array, index);
		field.SetValue(this, array);

		RecheckFlags();

		return array;
	}

	/// <summary>
	/// Clears a flag only when every array in its group is empty; for example, hasThreeSideEnds
	/// stays set while any of tNWE, tSWE, tNSW or tNSE still has a variant. The tN/tS/tW/tE, ci and
	/// ce arrays have no flag and are not checked.
	/// </summary>
	private void RecheckFlags()
	{
		if (dNW.Length == 0 && dNE.Length == 0 && dSW.Length == 0 && dSE.Length == 0)
		{
			hasDiagonals = false;
		}

		if (dcNW.Length == 0 && dcNE.Length == 0 && dcSW.Length == 0 && dcSE.Length == 0)
		{
			hasConnectedDiagonals = false;
		}

		if (tNWE.Length == 0 && tSWE.Length == 0 && tNSW.Length == 0 && tNSE.Length == 0)
		{
			hasThreeSideEnds = false;
		}

		if (tNSWE.Length == 0)
		{
			hasIsolatedBlock = false;
		}
	}
}
