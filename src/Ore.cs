/*
 * An ore item holding UV sets for tile layouts, plus resistance, hit effects, fuel values and a
 * minimap colour. Its category is fixed.
 */
using UnityEngine;


/// <summary>
/// This class represents an ore item, a generic ore item.
/// </summary>
[System.Serializable]
public class Ore: Item, IFuel {
	public UV[] tC;

	public UV[] tNSWE;
	public UV tN;
	public UV tS;
	public UV tW;
	public UV tE;
	public UV tNS;
	public UV tNW;
	public UV tNE;
	public UV tSW;
	public UV tSE;
	public UV tWE;
	public UV tNSW;
	public UV tNSE;
	public UV tNWE;
	public UV tSWE;

	public byte resistance;
	public bool onlyCenters;
	public Particle hitParticles;
	public SFX hitSound;
	public bool isFuel;
	public float fuelTime;
	public Color minimapColor = Color.white;

	/// <summary>
	/// Empties both arrays and sets every single UV back to its default.
	/// </summary>
	public void ResetUvs() {
		tC = new UV[0];
		tNSWE = new UV[0];
		tN =default(UV);
		tS =default(UV);
		tW =default(UV);
		tE =default(UV);
		tNS =default(UV);
		tNW =default(UV);
		tNE =default(UV);
		tSW =default(UV);
		tSE =default(UV);
		tWE =default(UV);
		tNSW =default(UV);
		tNSE =default(UV);
		tNWE =default(UV);
		tSWE =default(UV);
	}

	public bool IsFuel {
		get { return isFuel; }
	}
	public float FuelTime {
		get { return fuelTime; }
	}
	/// <summary>
	/// The setter ignores assignments, so Category always reads All.
	/// </summary>
	public override Category Category {
		get { return Category.All; }
		set { }
	}
}
