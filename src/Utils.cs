using System;
using UnityEngine;

public enum Direction
{
    None,
    Left,
    Right,
    Up,
    Down
}

public enum SideDirection
{
    Left,
    Right,
}

public enum FadeInOutStatus 
{
    In,
    Out,
    InOut,
    In_OutAfterCollision,
    InAfterCollision,
    OutAfterCollision,
    InOutAfterCollision
}

public enum Gender {
    Male,
    Female
}

[Serializable]
public struct LiquidData {
    public LiquidID id;
    public string name;
    public Sprite icon;
    public byte flowSpeed;
    public Color32 color;
}

public enum LiquidID {
    None,
    Water,
    Lava,
    Poison
}

public enum LookDirection {
    Left,
    Right,
    Player
}

public enum MarkedType
{
    None,
    Normal,
    Stackable
}

public enum Menu
{
    MainMenu,
    SinglePlayerSaves,
    MultiplayerSaves,
    CharCreation,
    Options,
    Controls
}

public enum NeededType { 
    Needed,
    NeededIndestructible,
    BackNeeded,
    BackNeededIndestructible
}

public enum OreID {
    None,
    /// <summary>
    /// Ore IDs start at 3001 and count up: Gold is 3002, Flint 3003.
    /// </summary>
    Coal = 3001,
    Gold,
    Flint
}

public enum ProjectileType {
    Linear,
    Gravity,
    LinearSpiral
}

public enum RandomMoveCoordinates {
    None,
    XY,
    XZ,
    YZ,
    XYZ
}

public enum ShakeType
{
    GreatWeapon,
    WeakHurt,
    StrongHurt,
    ShakeStomp,
    MediumShake
}

[Serializable]
public struct SkinList
{
    public SpineCharacter.SkinColor color;

    /// <summary>
    /// Lists attachment names restricted to the current skin in the editor picker.
    /// </summary>
    [Spine.Unity.SpineAttachment(currentSkinOnly: true)]
    public string[] attachments;
}

[Serializable]
public struct SlotAttachment
{
    [Spine.Unity.SpineSlot]
    public string slot;

    /// <summary>
    /// Only placeholder attachments of the current skin can be picked.
    /// </summary>
    [Spine.Unity.SpineAttachment(currentSkinOnly: true, placeholdersOnly: true)]
    public string attachment;
}

[Serializable]
public struct SlotAttachmentList
{
    [Spine.Unity.SpineSlot]
    public string slot;

    /// <summary>
    /// Picker offers placeholders from all skins, not only the current one.
    /// </summary>
    [Spine.Unity.SpineAttachment(currentSkinOnly: false, placeholdersOnly: true)]
    public string[] attachments;
}

public enum StatusEffectID {
    /// <summary>
    /// IDs start at 1, so 0 is no effect; Hypothermia is 2 and Suffocation 11.
    /// </summary>
    Cold = 0x1,
    Hypothermia,
    Freezing,
    Hot,
    Hyperthermia,
    Burning,
    Starvation,
    Dehydration,
    FoodPoison,
    Wet,
    Suffocation
}

public enum TemperatureState {
    /// <summary>
    /// Centred on Normal as 0: colder states are negative, hotter positive, Burning being 3.
    /// </summary>
    Freezing = -3,
    Hypothermia,
    Cold,
    Normal,
    Hot,
    Hyperthermia,
    Burning
}

public enum ToolType {
    Pickaxe,
    Axe,
    Hoe,
    WateringCan
}

public enum TreeType {
    GrovePine,
    Oak,
    Birch,
    Cactus
}

public struct TriggerData
{
    public bool onlyPlayer;
    public bool constant;
    public Vector2 position;
    public Vector2 size;
    public ConditionGroup activationCondition;
    public EventActionGroup actions;
}

public enum UpdateBlockType
{
    Insertion,
    Removal
}

public enum VisualPlane
{
    Background,
    Middleground,
    Foreground
}

public enum WeaponHandle {
    BareHands,
    OneHanded,
    TwoHanded,
    Bow,
    Spear
}

[Serializable]
public enum WeaponType
{
    Sword,
    GreatSword,
    Hammer,
    GreatHammer,
    Spear,
    Bow,
    Shield
}

public enum Weather {
    Sunny,
    Rainy,
    Cloudy
}

public enum WindForce {
    Weak,
    Normal,
    Strong
}

public enum abilityType
{
    NORMAL_ATK = 0,
    ROLLING = 1,
    FIREBALL = 2,
    LIGHTNING = 3,
    ICE_SNEEZE = 4
}
