using System.Collections.Generic;
using System.IO;

/// <summary>
/// Generation-time twin of Chunk: plain grids filled by RegionGenerator's passes, with the same
/// placement rules as Chunk, and Compact writing the same payload Chunk.Save writes, so
/// Chunk.Load reads it back.
/// </summary>
public class ChunkB
{
    private const int chunkSize = 32;
    private const byte m_building = 2;

    public ChunkID chunkId;
    public ushort[,] blocks;
    public ushort[,] backBlocks;
    public ushort[,] coverages;
    public ushort[,] ores;
    public ushort[,] liquidMass;
    public ushort[,] newLiquidMass;
    public LiquidID[,] liquidType;
    public byte[,] options;
    public byte[,] mapLight;
    public BlockItemMarkedB[,] registeredBlocks;
    public List<WorldItemB> items = new List<WorldItemB>();
    public List<EntityB> entities = new List<EntityB>();

    private readonly RegionGenerator rg;
    // The placed map the chunk overlaps, if any: its name, light colours, music and snapshot are
    // saved with the chunk.
    private MapLocation mapLocation;

    public ChunkB(ChunkID chunkId, RegionGenerator rg)
    {
        this.chunkId = chunkId;
        this.rg = rg;
        blocks = new ushort[chunkSize, chunkSize];
        backBlocks = new ushort[chunkSize, chunkSize];
        coverages = new ushort[chunkSize, chunkSize];
        ores = new ushort[chunkSize, chunkSize];
        liquidMass = new ushort[chunkSize, chunkSize];
        newLiquidMass = new ushort[chunkSize, chunkSize];
        liquidType = new LiquidID[chunkSize, chunkSize];
        options = new byte[chunkSize, chunkSize];
        mapLight = new byte[chunkSize, chunkSize];
        registeredBlocks = new BlockItemMarkedB[chunkSize, chunkSize];
    }

    public bool GetBuilding(int x, int y)
    {
        return (options[x, y] & m_building) != 0;
    }

    /// <summary>
    /// Fills the blocks. A cell inside a placed map takes the map's cell. Any other cell
    /// is solid below the column's ground line (the higher of the surface and low layers): stone
    /// below the low layer, the biome's block above it, and caves (BiomeGeneration.IsCave) hollow
    /// out the front block. Every cell under the ground line keeps a back block of the same kind.
    /// </summary>
    public void GenTerrain()
    {
        for (int x = 0; x < chunkSize; x++)
        {
            int gx = chunkId.x * chunkSize + x;
            float surface = rg.surfaceLevels[gx];
            float low = rg.lowLevels[gx];

            for (int y = 0; y < chunkSize; y++)
            {
                int gy = chunkId.y * chunkSize + y;

                if (rg.TryGetMapData(new Vector2i(gx, gy), out MapBlockData data, out MapLocation location))
                {
                    // As in Chunk.LoadFromMap outside the map editor, the editor's air block
                    // (2801) becomes empty.
                    blocks[x, y] = data.block == (ushort)BlockID.AirBlock ? (ushort)BlockID.None : data.block;
                    backBlocks[x, y] = data.backBlock;
                    coverages[x, y] = data.coverage;
                    ores[x, y] = data.ore;
                    liquidType[x, y] = data.liquid;
                    liquidMass[x, y] = data.liquidMass;
                    newLiquidMass[x, y] = data.liquidMass;
                    options[x, y] = data.options;
                    mapLight[x, y] = data.mapLight;

                    if (mapLocation == null)
                        mapLocation = location;
                    continue;
                }

                if (gy >= surface && gy >= low)
                    continue;

                BiomeID biome = rg.GetBiome(gx, gy);
                BlockID block;
                if (gy < low)
                {
                    block = BlockID.Stone;
                }
                else
                {
                    rg.biomes.TryGetValue(biome, out BiomeData biomeData);
                    block = biomeData != null && biomeData.biomeBlock != BlockID.None ? biomeData.biomeBlock : BlockID.Dirt;
                }

                backBlocks[x, y] = (ushort)block;
                if (!BiomeGeneration.IsCave(gx, gy, biome, rg))
                    blocks[x, y] = (ushort)block;
            }
        }
    }

    /// <summary>
    /// Lays the biome's coverage (grass) on every biome block whose upper neighbour is empty and
    /// dry. Cells of placed maps keep the coverage the map gave them.
    /// </summary>
    public void GenCoverage()
    {
        for (int x = 0; x < chunkSize; x++)
        {
            int gx = chunkId.x * chunkSize + x;

            for (int y = 0; y < chunkSize; y++)
            {
                if (blocks[x, y] == (ushort)BlockID.None || coverages[x, y] != 0)
                    continue;

                int gy = chunkId.y * chunkSize + y;
                if (rg.TryGetMapData(new Vector2i(gx, gy), out MapBlockData data))
                    continue;

                if (!rg.biomes.TryGetValue(rg.GetBiome(gx, gy), out BiomeData biomeData) || biomeData == null)
                    continue;

                if (biomeData.biomeCoverage == CoverageID.None || blocks[x, y] != (ushort)biomeData.biomeBlock)
                    continue;

                if (rg.GetBlock(this, x, y + 1) == BlockID.None && rg.GetLiquid(this, x, y + 1).id == LiquidID.None)
                    coverages[x, y] = (ushort)biomeData.biomeCoverage;
            }
        }
    }

    /// <summary>
    /// Index of the first needed set whose cells all meet their rule, or -1; the rules of
    /// Chunk.CheckNeededBlocks, unflipped.
    /// </summary>
    public int CheckNeededBlocks(List<NeededSet> neededBlocks, int originX, int originY)
    {
        for (int i = 0; i < neededBlocks.Count; i++)
        {
            bool valid = true;
            CoverageID neededCoverage = neededBlocks[i].neededCoverage;
            for (int j = 0; j < neededBlocks[i].neededSet.Count; j++)
            {
                NeededBlock neededBlock = neededBlocks[i].neededSet[j];
                int bx = originX + neededBlock.x;
                int by = originY + neededBlock.y;

                BlockID need = rg.GetBlock(this, bx, by);
                if (neededBlock.type == NeededType.BackNeeded || neededBlock.type == NeededType.BackNeededIndestructible)
                {
                    BlockID background = rg.GetBlock(this, bx, by, true);
                    if (background == BlockID.None || background == BlockID.AirBlock)
                    {
                        if (!rg.GetBuilding(this, bx, by) || need == BlockID.None || need == BlockID.AirBlock)
                        {
                            valid = false;
                            break;
                        }
                    }
                }
                else
                {
                    if ((need == BlockID.None || need == BlockID.AirBlock) && rg.GetRegisteredBlock(this, bx, by).type != MarkedType.Stackable)
                    {
                        valid = false;
                        break;
                    }
                    if (neededCoverage != CoverageID.None && rg.GetCoverage(this, bx, by) != neededCoverage)
                    {
                        valid = false;
                        break;
                    }
                }

                if (neededBlocks[i].allowedBlocks.Count > 0 && !neededBlocks[i].allowedBlocks.Contains(need))
                {
                    valid = false;
                    break;
                }
            }

            if (valid)
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// True when every cell the item would fill is free: a building cell or one without a solid
    /// block, and held by no item other than ignore.
    /// </summary>
    public bool CheckMarkedBlocks(List<MarkedBlock> markedBlocks, int originX, int originY, WorldItemB ignore)
    {
        foreach (MarkedBlock markedBlock in markedBlocks)
        {
            int bx = originX + markedBlock.x;
            int by = originY + markedBlock.y;

            BlockID marked = rg.GetBlock(this, bx, by);
            if (!rg.GetBuilding(this, bx, by) && marked != BlockID.None && marked != BlockID.AirBlock)
            {
                return false;
            }

            BlockItemMarkedB registered = rg.GetRegisteredBlock(this, bx, by);
            if (registered.type != MarkedType.None && (ignore == null || registered.worldItem != ignore))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Places a world item read from a map at local (x, y) without checks, and registers the
    /// cells it holds.
    /// </summary>
    public void SetItem(int x, int y, WorldItemB worldItem)
    {
        worldItem.chunk = this;
        worldItem.x = x;
        worldItem.y = y;
        items.Add(worldItem);

        int directionMultiplier = (!worldItem.misc.flipMarkedBlock || worldItem.side == SideDirection.Left) ? 1 : -1;
        foreach (MarkedBlock markedBlock in worldItem.misc.markedBlocks)
        {
            rg.SetRegisteredBlock(this, x + markedBlock.x * directionMultiplier, y + markedBlock.y, new BlockItemMarkedB(worldItem, markedBlock.type));
        }
    }

    /// <summary>
    /// Creates a generated item at local (x, y). With checkMarking the needed and marked blocks
    /// are checked first (the generator's callers check them themselves); null when they fail.
    /// </summary>
    public WorldItemB SetItem(int x, int y, Misc misc, SideDirection sideDirection, bool placedByPlayer, bool checkMarking, bool active)
    {
        if (checkMarking && (CheckNeededBlocks(misc.neededBlocks, x, y) == -1 || !CheckMarkedBlocks(misc.markedBlocks, x, y, null)))
        {
            return null;
        }

        WorldItemB worldItem = new WorldItemB
        {
            misc = misc,
            side = sideDirection,
            placedByPlayer = placedByPlayer,
            active = active,
            allowInteraction = true
        };
        SetItem(x, y, worldItem);
        return worldItem;
    }

    public void AddEntity(EntityB entity)
    {
        entities.Add(entity);
    }

    /// <summary>
    /// Writes the chunk in Chunk.Save's layout (format 6) and LZ4-compresses it, with its size
    /// header, into buffer, as Chunk.Compact does.
    /// </summary>
    public void Compact(ref byte[] buffer)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write((int)6);

                WriteGrid(writer, blocks);
                WriteGrid(writer, backBlocks);
                WriteGrid(writer, coverages);
                WriteGrid(writer, ores);
                WriteGrid(writer, liquidMass);
                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        writer.Write((byte)liquidType[x, y]);
                    }
                }
                WriteGrid(writer, options);
                WriteGrid(writer, mapLight);

                byte[] itemsAndEntities = GetItemsAndEntities();
                if (itemsAndEntities != null)
                {
                    writer.Write(itemsAndEntities.Length);
                    writer.Write(itemsAndEntities);
                }
                else
                {
                    writer.Write(0);
                }

                UnityEngine.Color32[] lightColors = mapLocation != null
                    ? new[] { mapLocation.lightColor1, mapLocation.lightColor2, mapLocation.lightColor3, mapLocation.lightColor4, mapLocation.lightColor5 }
                    : new UnityEngine.Color32[5];
                for (int i = 0; i < lightColors.Length; i++)
                {
                    writer.Write(lightColors[i].r);
                    writer.Write(lightColors[i].g);
                    writer.Write(lightColors[i].b);
                }

                writer.Write(mapLocation != null && mapLocation.name != null ? mapLocation.name : "");
                writer.Write(mapLocation != null && mapLocation.musicName != null ? mapLocation.musicName : "");
                writer.Write(mapLocation != null && mapLocation.ambientName != null ? mapLocation.ambientName : "");
                writer.Write((byte)(mapLocation != null ? mapLocation.audioSnapshot : Map.AudioSnapshot.None));
                writer.Flush();

                LZ4.compressBuffer(ms.ToArray(), ref buffer, 1, true);
            }
        }
    }

    /// <summary>
    /// The items and entities blob Chunk.LoadItemsAndEntities reads: a ushort item count and the
    /// item records, then a ushort entity count and the entity records. Null when both are empty.
    /// </summary>
    private byte[] GetItemsAndEntities()
    {
        if (items.Count == 0 && entities.Count == 0)
            return null;

        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                writer.Write((ushort)items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    items[i].SaveToStream(writer);
                }

                writer.Write((ushort)entities.Count);
                for (int i = 0; i < entities.Count; i++)
                {
                    entities[i].SaveToStream(writer, rg);
                }
                writer.Flush();

                return ms.ToArray();
            }
        }
    }

    private static void WriteGrid(BinaryWriter writer, ushort[,] grid)
    {
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                writer.Write(grid[x, y]);
            }
        }
    }

    private static void WriteGrid(BinaryWriter writer, byte[,] grid)
    {
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                writer.Write(grid[x, y]);
            }
        }
    }
}
