/*
 * Records which status effect is active and when it started. It is saved as a version int, a
 * one-byte id and a double.
 */
using System.IO;

public struct StatusActive {
    public const int version = 1;
    public StatusEffectID id;
    public double timeStarted;

    public StatusActive(StatusEffectID id, double timeStarted) {
        this.id = id;
        this.timeStarted = timeStarted;
    }

    public void SaveToStream(BinaryWriter writer) {
        writer.Write(version);
        writer.Write((byte)id);
        writer.Write(timeStarted);
    }

    public static StatusActive LoadFromStream(BinaryReader reader) {
        // The version value is read and discarded; loading does not branch on it.
        reader.ReadInt32();

        var id = (StatusEffectID)reader.ReadByte();
        var timeStarted = reader.ReadDouble();

        return new StatusActive(id, timeStarted);
    }
}
