/*
 * Writes and reads one world item as a versioned binary record, with SaveToStream always emitting
 * version 4 and LoadFromStream also accepting older versions. The reader must consume exactly the
 * writer's fields in the same order, padding included, or every later field shifts. Custom data is
 * parsed record by record on load and rebuilt into a byte array that starts with its own record
 * count, which SaveToStream writes back without framing.
 */
using System.Collections.Generic;
using System.IO;

public class WorldItemB {
    public Misc misc;
    public ChunkB chunk;
    public int x;
    public int y;
    public bool placedByPlayer;
    public bool active;
    public bool allowInteraction;
    public SideDirection side;
    public List<ItemIdContainer> itemsToSpawn;
    public byte[] customDatas;

    public void SaveToStream(BinaryWriter writer) {
        // Version tag; fields added in versions 2 and 4 are only read when the tag is at least
        // that high.
        writer.Write((byte)4);
        writer.Write((ushort)misc.id);
        writer.Write(active);
        writer.Write(allowInteraction);
        writer.Write(placedByPlayer);
        // Eight zero bytes are kept for player-placed growable items, matching the double
        // LoadFromStream reads and discards.
        if (placedByPlayer && misc.canGrow) {
            writer.Write(0d); // Not used anymore
        }
        // One byte per axis, so only 0 to 255 survive; an x of 300 is written as 44.
        writer.Write((byte)x);
        writer.Write((byte)y);
        writer.Write((byte)side);

        if (itemsToSpawn != null) {
            writer.Write(itemsToSpawn.Count);
            for (int i = 0; i != itemsToSpawn.Count; i++) {
                itemsToSpawn[i].SaveToStream(writer);
            }
        }
        else {
            writer.Write(0);
        }
        // No length precedes the array, so customDatas must already begin with its Int32 record
        // count; null writes a count of 0.
        if (customDatas != null) {
            writer.Write(customDatas);
        }
        else {
            writer.Write(0);
        }
    }

    public static WorldItemB LoadFromStream(BinaryReader reader, RegionGenerator rg) {
        WorldItemB worldItem = new WorldItemB();
        byte version = reader.ReadByte();
        // The ushort indexes rg.items and the entry is cast with as, so a non-Misc entry gives a
        // null misc.
        worldItem.misc = rg.items[reader.ReadUInt16()] as Misc;
        worldItem.active = reader.ReadBoolean();
        if (version >= 2) {
            worldItem.allowInteraction = reader.ReadBoolean();
        }
        else {
            // Records older than version 2 have no flag and default to allowing interaction.
            worldItem.allowInteraction = true;
        }
        worldItem.placedByPlayer = reader.ReadBoolean();
        if (worldItem.placedByPlayer && worldItem.misc.canGrow) {
            reader.ReadDouble(); // Not used anymore.
        }
        // The two position bytes are consumed to keep the stream aligned; x and y are not set from
        // them.
        reader.ReadByte();
        reader.ReadByte();
        worldItem.side = (SideDirection)reader.ReadByte();

        // Records before version 4 end here, leaving itemsToSpawn and customDatas null.
        if (version >= 4) {
            int count = reader.ReadInt32();
            // A count of 0 leaves itemsToSpawn null, the same state that saves as 0.
            if (count > 0) {
                worldItem.itemsToSpawn = new List<ItemIdContainer>(count);
                for (int i = 0; i != count; i++) {
                    worldItem.itemsToSpawn.Add(ItemIdContainer.LoadFromStream(reader));
                }
            }
            // Records carry no byte length, so each is decoded field by field and re-encoded here.
            using (MemoryStream memoryStream = new MemoryStream())
            using (BinaryWriter subWriter = new BinaryWriter(memoryStream)) {
                count = reader.ReadInt32();
                subWriter.Write(count);
                for (int i = 0; i != count; i++) {
                    // A type with no case below contributes only its code; no payload is read for
                    // it.
                    CustomDataType type = (CustomDataType)reader.ReadUInt16();
                    subWriter.Write((ushort)type);
                    switch (type) {
                        // Chest: a byte slot count, each slot a presence flag and, when set, an
                        // item then a UInt16, followed by two flags.
                        case CustomDataType.Chest:
                            int chestCount = reader.ReadByte();
                            subWriter.Write((byte)chestCount);
                            for (int j = 0; j != chestCount; j++) {
                                bool itemIsNotNull = reader.ReadBoolean();
                                subWriter.Write(itemIsNotNull);
                                if (itemIsNotNull) {
                                    // Items are decoded through ItemFactory and re-encoded by the
                                    // item's SaveToStream, not copied byte for byte.
                                    ItemFactory.LoadFromStream(reader).SaveToStream(subWriter);
                                    subWriter.Write(reader.ReadUInt16());
                                }
                            }
                            subWriter.Write(reader.ReadBoolean());
                            subWriter.Write(reader.ReadBoolean());
                            break;
                        case CustomDataType.ItemExit:
                            subWriter.Write(reader.ReadString());
                            subWriter.Write(reader.ReadString());
                            subWriter.Write(reader.ReadString());
                            subWriter.Write(reader.ReadBoolean());
                            subWriter.Write(reader.ReadBoolean());
                            break;
                        case CustomDataType.Door:
                            subWriter.Write(reader.ReadBoolean());
                            subWriter.Write(reader.ReadBoolean());
                            break;
                        case CustomDataType.AssignSpot:
                            subWriter.Write(reader.ReadInt32());
                            break;
                        // Cooker: two doubles, then three optional item slots in the chest slot
                        // form.
                        case CustomDataType.Cooker:
                            subWriter.Write(reader.ReadDouble());
                            subWriter.Write(reader.ReadDouble());
                            bool itemIsNotNull2 = reader.ReadBoolean();
                            subWriter.Write(itemIsNotNull2);
                            if (itemIsNotNull2) {
                                ItemFactory.LoadFromStream(reader).SaveToStream(subWriter);
                                subWriter.Write(reader.ReadUInt16());
                            }
                            bool itemIsNotNull3 = reader.ReadBoolean();
                            subWriter.Write(itemIsNotNull3);
                            if (itemIsNotNull3) {
                                ItemFactory.LoadFromStream(reader).SaveToStream(subWriter);
                                subWriter.Write(reader.ReadUInt16());
                            }
                            bool itemIsNotNull4 = reader.ReadBoolean();
                            subWriter.Write(itemIsNotNull4);
                            if (itemIsNotNull4) {
                                ItemFactory.LoadFromStream(reader).SaveToStream(subWriter);
                                subWriter.Write(reader.ReadUInt16());
                            }
                            break;
                        // Heater: one double and a single optional item slot.
                        case CustomDataType.Heater:
                            subWriter.Write(reader.ReadDouble());
                            bool itemIsNotNul = reader.ReadBoolean();
                            subWriter.Write(itemIsNotNul);
                            if (itemIsNotNul) {
                                ItemFactory.LoadFromStream(reader).SaveToStream(subWriter);
                                subWriter.Write(reader.ReadUInt16());
                            }
                            break;
                        case CustomDataType.CityFlag:
                            subWriter.Write(reader.ReadString());
                            subWriter.Write(reader.ReadString());
                            break;
                    }
                }
                // The array begins with the Int32 count written above, the layout SaveToStream
                // writes back unchanged.
                worldItem.customDatas = memoryStream.ToArray();
            }
        }
        return worldItem;
    }
}
