/*
 * Holds one serialized entity record and copies it into another stream field by field, moving the
 * entity to planetPosition and re-rooting its event groups on the way. Which fields exist depends
 * on the record's version, so every read must follow the same version gates as the format that
 * wrote the bytes. Errors are logged and rethrown so callers can reject the record.
 */
using System.IO;
using UnityEngine;


public class EntityB
{
    public byte[] entityBytes;
    public Vector2i planetPosition;
    /// <summary>
    /// Assigned as the root of each EventActionGroup before that group is rewritten.
    /// </summary>
    Vector2i root;

    public EntityB(byte[] entityBytes, int gx, int gy, Vector2i root)
    {
        this.entityBytes = entityBytes;
        this.planetPosition = new Vector2i(gx, gy);
        this.root = root;
        // A dry copy makes a malformed record throw here, inside the caller's per-cell try, so it
        // is never added to the chunk and cannot abort the region's save later.
        SaveToStream(new BinaryWriter(new MemoryStream()), null);
    }

    public void SaveToStream(BinaryWriter writer, RegionGenerator rg)
    {
        try
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(entityBytes)))
            {
                ushort id = reader.ReadUInt16();
                writer.Write(id);

                ushort version = reader.ReadUInt16();
                writer.Write(version);

                // Version 13 and later carry a 16-byte GUID, copied unchanged.
                if (version >= 13)
                {
                    writer.Write(reader.ReadBytes(16));
                }

                if (version >= 3)
                {
                    // The spawn condition is parsed and written back, because its byte length
                    // depends on its contents.
                    ConditionGroup spawnCondition = ConditionGroup.LoadFromStream(reader);
                    spawnCondition.SaveToStream(writer);
                }

                writer.Write(reader.ReadString());

                bool isNPC = reader.ReadBoolean();
                writer.Write(isNPC);

                if (version >= 2)
                    writer.Write(reader.ReadByte());

                // The stored grid position is read only to advance the stream; planetPosition is
                // written in its place.
                int gridx = reader.ReadInt32();
                int gridy = reader.ReadInt32();
                writer.Write(planetPosition.x);
                writer.Write(planetPosition.y);

                if (version >= 4)
                {
                    if (version >= 6)
                    {
                        // Write template activate
                        EventActionGroup templateActivate = EventActionGroup.LoadFromStream(reader);
                        templateActivate.root = root;
                        templateActivate.SaveToStream(writer);
                    }

                    // Write patroll event
                    EventActionGroup patrol = EventActionGroup.LoadFromStream(reader);
                    patrol.root = root;
                    patrol.SaveToStream(writer);

                    if (version >= 5)
                    {
                        writer.Write(reader.ReadBoolean());
                        writer.Write(reader.ReadBoolean());
                    }
                }

                // Example: version 9 copies customOffset, skips customOffset2 (which needs 14),
                // copies the ammo flag and int, the weapon flag and int, and a float, then the
                // trailing bool.
                if (version >= 7)
                {
                    if (version >= 8)
                    {
                        byte customOffset = reader.ReadByte();
                        writer.Write(customOffset);

                        if (version >= 9)
                        {
                            if (version >= 14)
                            {
                                byte customOffset2 = reader.ReadByte();
                                writer.Write(customOffset2);
                            }

                            bool hasAmmo = reader.ReadBoolean();
                            writer.Write(hasAmmo);
                            writer.Write(reader.ReadInt32());

                            bool hasWeapon = reader.ReadBoolean();
                            writer.Write(hasWeapon);
                            writer.Write(reader.ReadInt32());

                            writer.Write(reader.ReadSingle());
                        }
                    }

                    writer.Write(reader.ReadBoolean());
                }

                // From version 10, a data-type byte selects the payload: 1 means optional NPC
                // data, 2 means a single byte, and any other value means nothing follows.
                if (version >= 10)
                {
                    byte dataType = reader.ReadByte();
                    writer.Write(dataType);

                    if (dataType == 1)
                    {
                        bool hasNPCData = reader.ReadBoolean();
                        writer.Write(hasNPCData);
                        if (hasNPCData)
                        {
                            // NPCData copies its own variable-length block from reader to writer.
                            EntityManager.NPCData.PassToStream(reader, writer);
                        }
                    }
                    else if (dataType == 2)
                    {
                        writer.Write(reader.ReadByte());
                    }
                }
                else
                {
                    // Older records mark data with a flag instead, and versions up to 7 include an
                    // extra byte before the NPC flag.
                    bool hasData = reader.ReadBoolean();
                    writer.Write(hasData);
                    if (hasData)
                    {
                        if (version <= 7)
                            writer.Write(reader.ReadByte());

                        bool hasNPCData = reader.ReadBoolean();
                        writer.Write(hasNPCData);
                        if (hasNPCData)
                        {
                            EntityManager.NPCData.PassToStream(reader, writer);
                        }
                    }
                }

                // Interaction data is present only when this flag is set. Version 11 adds a bool
                // before the two strings, and version 12 adds a bool after them.
                bool hasInteract = reader.ReadBoolean();
                writer.Write(hasInteract);
                if (hasInteract)
                {
                    if (version >= 11)
                        writer.Write(reader.ReadBoolean());

                    writer.Write(reader.ReadString());
                    writer.Write(reader.ReadString());

                    if (version >= 12)
                    {
                        writer.Write(reader.ReadBoolean());
                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.ToString());
            // Rethrowing keeps the original stack trace and lets the constructor's dry run fail on
            // malformed bytes.
            throw;
        }
    }
}
