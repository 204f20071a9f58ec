/*
 * Holds a work position as an id, a grid cell x/y and a byte wp. It is written and read in binary
 * in the fixed order ushort, int, int, byte, which is 11 bytes. Equality and hashing compare only
 * id and the cell.
 */
using UnityEngine;
using System;

using UnityEngine.UI;
using System.IO;
using TMPro;

[Serializable]
public struct WorkPosition {
    public ushort id;
    public int x, y;
    public byte wp;

    public WorkPosition(ushort id, Vector2i position, byte wp) {
        this.id = id;
        this.x = position.x;
        this.y = position.y;
        this.wp = wp;
    }

    public WorkPosition (ushort id, int x, int y, byte wp) {
        this.id = id;
        this.x = x;
        this.y = y;
        this.wp = wp;
    }

    public void SaveToStream (BinaryWriter writer) {
        writer.Write(id);
        writer.Write(x);
        writer.Write(y);
        writer.Write(wp);
    }

    public static WorkPosition LoadFromStream (BinaryReader reader) {
        // C# evaluates arguments left to right, so the reads follow the SaveToStream write order.
        return new WorkPosition(reader.ReadUInt16(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadByte());
    }

	public static bool operator == (WorkPosition left, WorkPosition right) {
        // wp is ignored, so positions that differ only in wp compare equal.
        return left.id == right.id && left.x == right.x && left.y == right.y;
	}

	public static bool operator != (WorkPosition left, WorkPosition right) {
        return left.id != right.id || left.x != right.x || left.y != right.y;
	}

	public override bool Equals (object obj) {
		if (obj == null) return false;
		// The unboxing cast throws InvalidCastException when obj is not a WorkPosition.
		return this == (WorkPosition) obj;
	}

	public override int GetHashCode () {
		// The hash uses only id, x and y, which keeps it consistent with ==.
		return 17 * (23 + id.GetHashCode()) * (23 + x.GetHashCode()) * (23 + y.GetHashCode());
	}
}
