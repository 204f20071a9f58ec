/*
 * An item type for placeable world objects. It holds drops, breaking rules, growth, fire
 * replacement, fuel and heat values, and the prefab and marks used for placement. Copy creates a
 * Misc, and CopyValues fills the base Item fields before the Misc ones.
 */
using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class Misc : Item, IFuel {

	//Can Drop
	public List<Drop> drops = new List<Drop>();
	[HideInInspector]
	public List<MarkedBlock> markedBlocks;
	public bool customDamage;
	public bool customDeath;
	public bool allowChangeSide;
	public bool holdingAnim;
	public GameObject holdingPrefab;
	/// <summary>
	/// Defaults to 10 for new assets.
	/// </summary>
	public ushort resistance = 10;
	public SideDirection defaultSide;
	public bool breakableByPickaxe = true;
	public bool breakableByAxe = true;
	public bool canGrow = false;
	/// <summary>
	/// CopyValues gives each copy its own itemsToGrow list, while drops, markedBlocks and
	/// neededBlocks stay shared with the source.
	/// </summary>
	public List<ItemToGrow> itemsToGrow = new List<ItemToGrow>();
	public float timeToGrow;
	public Misc changeOnFire;
	public List<NeededSet> neededBlocks;
	public WorldItem prefab;
	public Sprite placeMark;
	//PlacementMark
	public Vector2 placeMarkPosition;
	public string secondaryAnim;
	public string secondaryAttachment;
	public bool isFuel;
	public float fuelTime;
	public bool emitHeat = false;
	public float heat = 0.0f;
	public float heatDistance = 0.0f;
	public bool flipMarkedBlock;
	public SFX hitSound;
	public Particle hitParticles;

	/// <summary>
	/// These two properties expose the fuel fields through IFuel.
	/// </summary>
	public bool IsFuel {
		get { return isFuel; }
	}
	public float FuelTime {
		get { return fuelTime; }
	}

	/// <summary>
	/// Copies data to the new object
	/// </summary>
	public override Item Copy() {
		// It must be a Misc instance, because CopyValues casts the target with as Misc and sets
		// its fields.
		Item item = CreateInstance<Misc>();
		CopyValues(item);
		return item;
	}

	/// <summary>
	/// For Override. Copies of the item's properties (copy constructor)
	/// </summary>
	protected override void CopyValues(Item item) {
		// Base fields are copied first, then the Misc-specific ones.
		base.CopyValues(item);
		
		(item as Misc).markedBlocks = markedBlocks;
		(item as Misc).customDamage = customDamage;
		(item as Misc).customDeath = customDeath;
		(item as Misc).allowChangeSide = allowChangeSide;
		(item as Misc).defaultSide = defaultSide;
		(item as Misc).canGrow = canGrow;
		(item as Misc).itemsToGrow = new List<ItemToGrow>(itemsToGrow);
		(item as Misc).timeToGrow = timeToGrow;
		(item as Misc).neededBlocks = neededBlocks;
		(item as Misc).prefab = prefab;
		(item as Misc).placeMark = placeMark;
		(item as Misc).placeMarkPosition = placeMarkPosition;
		(item as Misc).drops = drops;
		(item as Misc).resistance = resistance;
		(item as Misc).breakableByPickaxe = breakableByPickaxe;
		(item as Misc).breakableByAxe = breakableByAxe;
		(item as Misc).changeOnFire = changeOnFire;
		(item as Misc).isFuel = isFuel;
		(item as Misc).fuelTime = fuelTime;
		(item as Misc).emitHeat = emitHeat;
		(item as Misc).heat = heat;
		(item as Misc).heatDistance = heatDistance;
		(item as Misc).holdingAnim = holdingAnim;
		(item as Misc).holdingPrefab = holdingPrefab;
		(item as Misc).secondaryAnim = secondaryAnim;
		(item as Misc).secondaryAttachment = secondaryAttachment;
		(item as Misc).flipMarkedBlock = flipMarkedBlock;
		(item as Misc).hitSound = hitSound;
		(item as Misc).hitParticles = hitParticles;
	}

}
