/*
 * Integer 2D coordinate with component-wise add and subtract, value equality, and conversions to
 * and from Unity's Vector2, rounding when converting from float to int.
 */
using System;
using UnityEngine;

/// <summary>
/// Integer block coordinate (planet or map cells). Multiplying by a float gives a Vector2, which
/// is how block positions become world positions (x 0.5).
/// </summary>
[Serializable]
public struct Vector2i
{
    public int x;
    public int y;

    public static readonly Vector2i zero = new Vector2i(0, 0);

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2i operator +(Vector2i a, Vector2i b)
    {
        return new Vector2i(a.x + b.x, a.y + b.y);
    }

    public static Vector2i operator -(Vector2i a, Vector2i b)
    {
        return new Vector2i(a.x - b.x, a.y - b.y);
    }

    /// <summary>
    /// Scales into float space; (3, 4) * 0.5f gives (1.5, 2).
    /// </summary>
    public static Vector2 operator *(Vector2i a, float d)
    {
        return new Vector2(a.x * d, a.y * d);
    }

    public static bool operator ==(Vector2i a, Vector2i b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2i a, Vector2i b)
    {
        return a.x != b.x || a.y != b.y;
    }

    /// <summary>
    /// Explicit because precision is lost; Mathf.RoundToInt rounds halves to the even integer, so
    /// (2.5, 3.5) becomes (2, 4).
    /// </summary>
    public static explicit operator Vector2i(Vector2 v)
    {
        return new Vector2i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y));
    }

    /// <summary>
    /// Implicit, so a Vector2i can be passed wherever a Vector2 is expected.
    /// </summary>
    public static implicit operator Vector2(Vector2i v)
    {
        return new Vector2(v.x, v.y);
    }

    public override bool Equals(object obj)
    {
        // Null or any other type returns false before the cast is attempted.
        return obj is Vector2i && this == (Vector2i)obj;
    }

    public override int GetHashCode()
    {
        // Multiplies x by 397 and then XORs with y; (1, 2) gives 397 ^ 2 = 399, and large x wraps
        // around in the default unchecked context.
        return (x * 397) ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
