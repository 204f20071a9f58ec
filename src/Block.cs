/*
 * Placeable block item covering texture and border settings, render mode, lighting, breaking
 * rules, fuel data, sounds and per-layer light intensities. Copy creates a new Block and
 * CopyValues fills it, so a copied block keeps every setting and its Construction category.
 * Several fields have inspector defaults, such as a front intensity of 1 and a back intensity of
 * 0.4, and these carry over with the rest.
 */
using UnityEngine;

[System.Serializable]
public class Block : Item, IFuel
{
	public int orderId;
	public int texIndex;
    public BlockMask mask;
    public BlockBorder border;
	public RenderType renderType;
	public int tipID;
	public int tipID2;
	public bool platform;
	public bool transparent;
    public bool arable;
	public bool allowDiagonalOnTopCorner;
	public bool allowDiagonalOnBottomCorner;
	public float lightEmission;
	public Color lightEmissionColor;
    public float lightBlocking;
	public bool breakableByPickaxe = true;
    public byte resistance;
    public bool isFuel;
    public float fuelTime;
	public bool breakableByAxe;
    public Particle hitParticles;
    public float slideSpeed;
    public SFX hitSound;
    public SFX putSound;
    public SFX footstep;
    public SFX fall;
    public SFX jump;

    //Dependent variables
    public float frontIntensity = 1f;
	public float backIntensity = 0.4f;
	public float frontBuildingIntensity = 0.9f;
	public float backBuildingIntensity = 0.55f;
	public float colliderExtra = 0.038f;
	public Color minimapColor = Color.white;

    //IFuel
    public bool IsFuel => isFuel;
    public float FuelTime => fuelTime;

    /// <summary>
    /// The setter ignores any value, so every Block reports Construction.
    /// </summary>
    public override Category Category { get => Category.Construction; set { } }

    /// <summary>
    /// Creating a Block, not a base Item, keeps the subtype, so its overrides and fields survive
    /// the copy.
    /// </summary>
    public override Item Copy()
	{
		Item item = CreateInstance<Block>();
		CopyValues(item);
		return item;
	}

	/// <summary>
	/// Copies the base fields, then every Block field.
	/// </summary>
	protected override void CopyValues(Item item)
    {
		// The base call comes first so the shared item fields are set before the Block fields.
		base.CopyValues(item);
        (item as Block).orderId = orderId;
        (item as Block).texIndex = texIndex;
        (item as Block).mask = mask;
        (item as Block).renderType = renderType;
        (item as Block).platform = platform;
        (item as Block).transparent = transparent;
        (item as Block).allowDiagonalOnTopCorner = allowDiagonalOnTopCorner;
        (item as Block).allowDiagonalOnBottomCorner = allowDiagonalOnBottomCorner;
        (item as Block).lightEmission = lightEmission;
        (item as Block).lightEmissionColor = lightEmissionColor;
        (item as Block).lightBlocking = lightBlocking;
        (item as Block).resistance = resistance;
        (item as Block).border = border;
        (item as Block).tipID = tipID;
        (item as Block).tipID2 = tipID2;
        (item as Block).arable = arable;
        (item as Block).breakableByPickaxe = breakableByPickaxe;
        (item as Block).isFuel = isFuel;
        (item as Block).fuelTime = fuelTime;
        (item as Block).breakableByAxe = breakableByAxe;
        (item as Block).hitParticles = hitParticles;
        (item as Block).slideSpeed = slideSpeed;
        (item as Block).hitSound = hitSound;
        (item as Block).putSound = putSound;
        (item as Block).footstep = footstep;
        (item as Block).fall = fall;
        (item as Block).jump = jump;
        (item as Block).frontIntensity = frontIntensity;
        (item as Block).backIntensity = backIntensity;
        (item as Block).frontBuildingIntensity = frontBuildingIntensity;
        (item as Block).backBuildingIntensity = backBuildingIntensity;
        (item as Block).colliderExtra = colliderExtra;
        (item as Block).minimapColor = minimapColor;
    }

    /// <summary>
    /// Values are numbered explicitly, so reordering the members would not change their numeric
    /// values.
    /// </summary>
    public enum RenderType
    {
        Normal = 0,
        OnlyFullBorder = 1,
        BlockTip = 2
    }
}
