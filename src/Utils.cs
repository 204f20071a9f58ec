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

/// <summary>
/// Shared helpers: block keys, seeds, normalising, seeded random picks and small screen helpers.
/// </summary>
public static class Utils
{
    private static Camera camMain;

    /// <summary>
    /// The main camera, looked up again whenever the cached one is gone.
    /// </summary>
    public static Camera CamMain
    {
        get
        {
            if (camMain == null)
                camMain = Camera.main;
            return camMain;
        }
    }

    /// <summary>
    /// One int for a pair of coordinates: x in the low 16 bits, y above. Unique for coordinates in
    /// -32768..32767, negative ones included.
    /// </summary>
    public static int ConvertToKey(int x, int y)
    {
        return (y << 16) | (x & 0xFFFF);
    }

    public static int ConvertToKeySigned(Vector2i coord)
    {
        return ConvertToKey(coord.x, coord.y);
    }

    public static int ConvertToKeySigned(int x, int y)
    {
        return ConvertToKey(x, y);
    }

    /// <summary>
    /// Inverse of ConvertToKeySigned.
    /// </summary>
    public static Vector2i ConvertToCoordSigned(int key)
    {
        return new Vector2i((short)(key & 0xFFFF), key >> 16);
    }

    public static int GetSeed(Vector2i position)
    {
        return GetSeed(position.x, position.y);
    }

    /// <summary>
    /// A repeatable seed for a cell: the same coordinates always give the same value.
    /// </summary>
    public static int GetSeed(int x, int y)
    {
        unchecked
        {
            int hash = (x * 73856093) ^ (y * 19349663);
            hash ^= hash >> 13;
            hash *= 1274126177;
            return hash ^ (hash >> 16);
        }
    }

    /// <summary>
    /// Where value lies between min (0) and max (1); not clamped.
    /// </summary>
    public static float Normalize(float value, float min, float max)
    {
        return (value - min) / (max - min);
    }

    public static float Normalize(double value, double min, double max)
    {
        return (float)((value - min) / (max - min));
    }

    public static float NormalizeClamped(float value, float min, float max)
    {
        return Mathf.Clamp01(Normalize(value, min, max));
    }

    public static float NormalizeClamped(double value, double min, double max)
    {
        return Mathf.Clamp01(Normalize(value, min, max));
    }

    /// <summary>
    /// Inverse of Normalize: 0 gives min, 1 gives max.
    /// </summary>
    public static float Denormalize(float value, float min, float max)
    {
        return min + value * (max - min);
    }

    public static float Random01(System.Random random)
    {
        return (float)random.NextDouble();
    }

    /// <summary>
    /// Integer in min..max-1, like Random.Range.
    /// </summary>
    public static int RandomRange(int min, int max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static int RandomRange(int min, int max, System.Random random)
    {
        return max > min ? random.Next(min, max) : min;
    }

    public static int RandomRange(int min, int max, int seed)
    {
        return RandomRange(min, max, new System.Random(seed));
    }

    public static float RandomRange(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    public static float RandomRange(float min, float max, System.Random random)
    {
        return min + (float)random.NextDouble() * (max - min);
    }

    /// <summary>
    /// A seeded pick from the array; an empty or missing array gives default(T).
    /// </summary>
    public static T RandomArray<T>(T[] array, int seed)
    {
        return RandomArray(array, new System.Random(seed));
    }

    public static T RandomArray<T>(T[] array, System.Random random)
    {
        if (array == null || array.Length == 0)
            return default(T);
        return array[random.Next(array.Length)];
    }

    public static T RandomList<T>(System.Collections.Generic.List<T> list)
    {
        if (list == null || list.Count == 0)
            return default(T);
        return list[UnityEngine.Random.Range(0, list.Count)];
    }

    /// <summary>
    /// An all-zero UV (default(UV)) is the empty slot.
    /// </summary>
    public static bool IsValidUV(UV uv)
    {
        return uv.x1 != 0 || uv.y1 != 0 || uv.x2 != 0 || uv.y2 != 0 || uv.x3 != 0 || uv.y3 != 0 || uv.x4 != 0 || uv.y4 != 0;
    }

    /// <summary>
    /// Replaces the array by a copy without the element at index.
    /// </summary>
    public static void ArrayRemoveAt<T>(ref T[] array, int index)
    {
        T[] result = new T[array.Length - 1];
        Array.Copy(array, 0, result, 0, index);
        Array.Copy(array, index + 1, result, index, array.Length - index - 1);
        array = result;
    }

    /// <summary>
    /// Counts a timer down by the frame time, stopping at zero.
    /// </summary>
    public static void Cooldown(ref float timer)
    {
        if (timer > 0)
            timer = Mathf.Max(0, timer - Time.deltaTime);
    }

    /// <summary>
    /// "lightColor1" becomes "Light Color 1".
    /// </summary>
    public static string CamelToTitleCase(string text)
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder(text.Length + 8);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (i == 0)
            {
                builder.Append(char.ToUpperInvariant(c));
                continue;
            }
            char previous = text[i - 1];
            if ((char.IsUpper(c) && !char.IsUpper(previous)) || (char.IsDigit(c) && !char.IsDigit(previous)))
                builder.Append(' ');
            builder.Append(c);
        }
        return builder.ToString();
    }

    /// <summary>
    /// True when the colour is light enough for dark text on it.
    /// </summary>
    public static bool IsBright(Color color)
    {
        return 0.299f * color.r + 0.587f * color.g + 0.114f * color.b > 0.5f;
    }

    public static bool IsUnix()
    {
        PlatformID platform = Environment.OSVersion.Platform;
        return platform == PlatformID.Unix || platform == PlatformID.MacOSX;
    }

    public static bool IsMouseOnScreen()
    {
        Vector3 mouse = Input.mousePosition;
        return mouse.x >= 0 && mouse.y >= 0 && mouse.x <= Screen.width && mouse.y <= Screen.height;
    }

    /// <summary>
    /// The rectangle's screen area, its position being the top-left corner measured from the top
    /// of the screen.
    /// </summary>
    public static Rect RectTransformToScreenSpace(RectTransform transform)
    {
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        Rect rect = new Rect(transform.position.x, Screen.height - transform.position.y, size.x, size.y);
        rect.x -= transform.pivot.x * size.x;
        rect.y -= (1.0f - transform.pivot.y) * size.y;
        return rect;
    }
}
