/*
 * Writes an entity record header: id, version, a 16-byte GUID from version 13, and the spawn
 * condition from version 3. The data bytes follow raw, with no length prefix, in the layout
 * EntityB reads.
 */
using System.IO;


public struct EntityValues
{
    public ushort id;
    public ushort version;
    public System.Guid guid;
    public ConditionGroup spawnCondition;
    public byte[] data;

    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write(id);
        writer.Write(version);
        if (version >= 13)
        {
            writer.Write(guid.ToByteArray());
        }
        if (version >= 3)
        {
            spawnCondition.SaveToStream(writer);
        }
        writer.Write(data);
    }
}
