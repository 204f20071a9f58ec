/*
 * Stores, as an editable asset, the UV variants for each border piece of a block, flags saying
 * which piece groups are present, and four edge offsets. Each piece has a UV array and a matching
 * Random_ method that passes the array and a seed to Utils.RandomArray to pick one variant. The
 * editor helpers keep the flags in line with the arrays. RemoveAt deletes one variant by field
 * name, then RecheckFlags clears any flag whose arrays have all become empty. ResetUvs empties
 * everything at once.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// order only sets where the asset appears in Unity's Create menu.
/// </summary>
[CreateAssetMenu(order = 200)]
public class BlockBorder : ScriptableObject
{
	/// <summary>
	/// All 45 arrays start empty rather than null, so a fresh asset can go straight through the
	/// Length checks in RecheckFlags and through RemoveAt.
	/// </summary>
	public UV[] tN = new UV[0];
	public UV[] lcN = new UV[0];
	public UV[] rcN = new UV[0];
	public UV[] lrcN = new UV[0];
	public UV[] dNW = new UV[0];
	public UV[] dlcNW = new UV[0];
	public UV[] drcNW = new UV[0];
	public UV[] dlrcNW = new UV[0];
	public UV[] dNE = new UV[0];
	public UV[] dlcNE = new UV[0];
	public UV[] drcNE = new UV[0];
	public UV[] dlrcNE = new UV[0];
	public UV[] tS = new UV[0];
	public UV[] lcS = new UV[0];
	public UV[] rcS = new UV[0];
	public UV[] lrcS = new UV[0];
	public UV[] dSW = new UV[0];
	public UV[] dlcSW = new UV[0];
	public UV[] drcSW = new UV[0];
	public UV[] dlrcSW = new UV[0];
	public UV[] dSE = new UV[0];
	public UV[] dlcSE = new UV[0];
	public UV[] drcSE = new UV[0];
	public UV[] dlrcSE = new UV[0];
	public UV[] tW = new UV[0];
	public UV[] tcW = new UV[0];
	public UV[] bcW = new UV[0];
	public UV[] tbcW = new UV[0];
	public UV[] tE = new UV[0];
	public UV[] tcE = new UV[0];
	public UV[] bcE = new UV[0];
	public UV[] tbcE = new UV[0];
	public UV[] tNW = new UV[0];
	public UV[] tNE = new UV[0];
	public UV[] tSW = new UV[0];
	public UV[] tSE = new UV[0];
	public UV[] iNW = new UV[0];
	public UV[] iNE = new UV[0];
	public UV[] iSW = new UV[0];
	public UV[] iSE = new UV[0];
	public UV[] tNSWE = new UV[0];
	public UV[] tNWE = new UV[0];
	public UV[] tSWE = new UV[0];
	public UV[] tNSW = new UV[0];
	public UV[] tNSE = new UV[0];
	/// <summary>
	/// Nothing in this class sets the has* flags to true; ResetUvs and RecheckFlags only clear
	/// them.
	/// </summary>
	public bool hasNorth;
	public bool hasSouth;
	public bool hasSides;
	public bool hasNorthDiagonals;
	public bool hasSouthDiagonals;
	public bool hasExternalCorners;
	public bool hasInternalCorners;
	public bool hasIsolatedBlock;
	/// <summary>
	/// ResetUvs leaves these four offsets untouched.
	/// </summary>
	public float northOffset;
	public float southOffset;
	public float westOffset;
	public float eastOffset;

	/// <summary>
	/// Every Random_ method below does the same for its own array. Adding a piece therefore means
	/// adding a field, a method and a line in ResetUvs.
	/// </summary>
	public UV Random_tN(int seed)
	{
		return Utils.RandomArray(tN, seed);
	}

	public UV Random_lcN(int seed)
	{
		return Utils.RandomArray(lcN, seed);
	}

	public UV Random_rcN(int seed)
	{
		return Utils.RandomArray(rcN, seed);
	}

	public UV Random_lrcN(int seed)
	{
		return Utils.RandomArray(lrcN, seed);
	}

	public UV Random_dNW(int seed)
	{
		return Utils.RandomArray(dNW, seed);
	}

	public UV Random_dlcNW(int seed)
	{
		return Utils.RandomArray(dlcNW, seed);
	}

	public UV Random_drcNW(int seed)
	{
		return Utils.RandomArray(drcNW, seed);
	}

	public UV Random_dlrcNW(int seed)
	{
		return Utils.RandomArray(dlrcNW, seed);
	}

	public UV Random_dNE(int seed)
	{
		return Utils.RandomArray(dNE, seed);
	}

	public UV Random_dlcNE(int seed)
	{
		return Utils.RandomArray(dlcNE, seed);
	}

	public UV Random_drcNE(int seed)
	{
		return Utils.RandomArray(drcNE, seed);
	}

	public UV Random_dlrcNE(int seed)
	{
		return Utils.RandomArray(dlrcNE, seed);
	}

	public UV Random_tS(int seed)
	{
		return Utils.RandomArray(tS, seed);
	}

	public UV Random_lcS(int seed)
	{
		return Utils.RandomArray(lcS, seed);
	}

	public UV Random_rcS(int seed)
	{
		return Utils.RandomArray(rcS, seed);
	}

	public UV Random_lrcS(int seed)
	{
		return Utils.RandomArray(lrcS, seed);
	}

	public UV Random_dSW(int seed)
	{
		return Utils.RandomArray(dSW, seed);
	}

	public UV Random_dlcSW(int seed)
	{
		return Utils.RandomArray(dlcSW, seed);
	}

	public UV Random_drcSW(int seed)
	{
		return Utils.RandomArray(drcSW, seed);
	}

	public UV Random_dlrcSW(int seed)
	{
		return Utils.RandomArray(dlrcSW, seed);
	}

	public UV Random_dSE(int seed)
	{
		return Utils.RandomArray(dSE, seed);
	}

	public UV Random_dlcSE(int seed)
	{
		return Utils.RandomArray(dlcSE, seed);
	}

	public UV Random_drcSE(int seed)
	{
		return Utils.RandomArray(drcSE, seed);
	}

	public UV Random_dlrcSE(int seed)
	{
		return Utils.RandomArray(dlrcSE, seed);
	}

	public UV Random_tW(int seed)
	{
		return Utils.RandomArray(tW, seed);
	}

	public UV Random_tcW(int seed)
	{
		return Utils.RandomArray(tcW, seed);
	}

	public UV Random_bcW(int seed)
	{
		return Utils.RandomArray(bcW, seed);
	}

	public UV Random_tbcW(int seed)
	{
		return Utils.RandomArray(tbcW, seed);
	}

	public UV Random_tE(int seed)
	{
		return Utils.RandomArray(tE, seed);
	}

	public UV Random_tcE(int seed)
	{
		return Utils.RandomArray(tcE, seed);
	}

	public UV Random_bcE(int seed)
	{
		return Utils.RandomArray(bcE, seed);
	}

	public UV Random_tbcE(int seed)
	{
		return Utils.RandomArray(tbcE, seed);
	}
	public UV Random_tNW(int seed)
	{
		return Utils.RandomArray(tNW, seed);
	}

	public UV Random_tNE(int seed)
	{
		return Utils.RandomArray(tNE, seed);
	}

	public UV Random_tSW(int seed)
	{
		return Utils.RandomArray(tSW, seed);
	}

	public UV Random_tSE(int seed)
	{
		return Utils.RandomArray(tSE, seed);
	}

	public UV Random_iNW(int seed)
	{
		return Utils.RandomArray(iNW, seed);
	}

	public UV Random_iNE(int seed)
	{
		return Utils.RandomArray(iNE, seed);
	}

	public UV Random_iSW(int seed)
	{
		return Utils.RandomArray(iSW, seed);
	}

	public UV Random_iSE(int seed)
	{
		return Utils.RandomArray(iSE, seed);
	}

	public UV Random_tNSWE(int seed)
	{
		return Utils.RandomArray(tNSWE, seed);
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

	/// <summary>
	/// Replaces each array with a new empty one and clears all eight flags. This returns the asset
	/// to its freshly created state, except for the offsets.
	/// </summary>
	public void ResetUvs()
	{
		tN = new UV[0];
		lcN = new UV[0];
		rcN = new UV[0];
		lrcN = new UV[0];
		dNW = new UV[0];
		dlcNW = new UV[0];
		drcNW = new UV[0];
		dlrcNW = new UV[0];
		dNE = new UV[0];
		dlcNE = new UV[0];
		drcNE = new UV[0];
		dlrcNE = new UV[0];
		tS = new UV[0];
		lcS = new UV[0];
		rcS = new UV[0];
		lrcS = new UV[0];
		dSW = new UV[0];
		dlcSW = new UV[0];
		drcSW = new UV[0];
		dlrcSW = new UV[0];
		dSE = new UV[0];
		dlcSE = new UV[0];
		drcSE = new UV[0];
		dlrcSE = new UV[0];
		tW = new UV[0];
		tcW = new UV[0];
		bcW = new UV[0];
		tbcW = new UV[0];
		tE = new UV[0];
		tcE = new UV[0];
		bcE = new UV[0];
		tbcE = new UV[0];
		tNW = new UV[0];
		tNE = new UV[0];
		tSW = new UV[0];
		tSE = new UV[0];
		iNW = new UV[0];
		iNE = new UV[0];
		iSW = new UV[0];
		iSE = new UV[0];
		tNSWE = new UV[0];
		tNWE = new UV[0];
		tSWE = new UV[0];
		tNSW = new UV[0];
		tNSE = new UV[0];
		hasNorth = false;
		hasSouth = false;
		hasSides = false;
		hasNorthDiagonals = false;
		hasSouthDiagonals = false;
		hasExternalCorners = false;
		hasInternalCorners = false;
		hasIsolatedBlock = false;
	}

	/// <summary>
	/// Finds the public field called name by reflection, so name must match a UV[] field exactly,
	/// e.g. "tNW". Utils.ArrayRemoveAt takes the array by ref and may replace it, so the result is
	/// written back with SetValue before the flags are rechecked. Returns the updated array.
	/// </summary>
	public UV[] RemoveAt(string name, int index)
	{
		// An unknown name makes GetField return null, so GetValue throws. A field of another type
		// fails the UV[] cast.
		FieldInfo field = typeof(BlockBorder).GetField(name);
		UV[] array = (UV[])field.GetValue(this);
		Utils.ArrayRemoveAt(ref array, index);
		field.SetValue(this, array);

		// Runs after the write-back so that it sees the shortened array.
		RecheckFlags();

		return array;
	}

	/// <summary>
	/// Only clears flags, never sets them. A flag drops once every array it watches is empty: for
	/// example, hasSides stays true after tW is emptied as long as tE still holds one variant.
	/// hasNorth follows tN alone, hasSouth follows tS alone and hasIsolatedBlock follows tNSWE
	/// alone.
	/// </summary>
	private void RecheckFlags()
	{
		if (tN.Length == 0)
		{
			hasNorth = false;
		}

		if (tS.Length == 0)
		{
			hasSouth = false;
		}

		if (tW.Length == 0 && tE.Length == 0)
		{
			hasSides = false;
		}

		if (dNW.Length == 0 && dNE.Length == 0)
		{
			hasNorthDiagonals = false;
		}

		if (dSW.Length == 0 && dSE.Length == 0)
		{
			hasSouthDiagonals = false;
		}

		if (tNW.Length == 0 && tNE.Length == 0 && tSW.Length == 0 && tSE.Length == 0)
		{
			hasExternalCorners = false;
		}

		if (iNW.Length == 0 && iNE.Length == 0 && iSW.Length == 0 && iSE.Length == 0)
		{
			hasInternalCorners = false;
		}

		if (tNSWE.Length == 0)
		{
			hasIsolatedBlock = false;
		}
	}
}
