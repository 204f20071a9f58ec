/*
 * Builds terrain heights and places items for a world split into 32×32 chunks. Surface and
 * lower-layer heights per column come from sums of 1D simplex noise, shifted from a region's
 * surface level. Near biome borders the heights are blended using the left biome, right biome and
 * percentage that GetNearbyBiome reports. GenerateItemsAndEntities walks every cell of a chunk:
 * cells with stored map data are restored from bytes, and the rest go to a routine for their
 * biome. That routine rolls per-cell seeded chances and places an item only when the chunk's
 * needed-block and marked-block checks pass. IsCave and the noise helpers after it decide cave
 * space from fractal and marble-style 2D noise.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Holds no state of its own; every result depends only on the arguments, Region.Instance or the
/// RegionGenerator passed in.
/// </summary>
public static class BiomeGeneration
{
    /// <summary>
    /// Surface height at column x, read through the Region.Instance singleton. When GetNearbyBiome
    /// reports a left biome, the passed biome is ignored and the height is a Mathf.Lerp between the
    /// left and right biomes' heights, weighted by percentage; Lerp clamps that weight to 0..1.
    /// Example: left height 60, right height 50 and percentage 0.25 give 57.5.
    /// </summary>
    public static float SurfaceLayer(BiomeID biome, int x)
    {
        NearbyBiome nearbyBiome = Region.Instance.GetNearbyBiome(x);
        // Only the left biome is tested; when it is None, the right biome and percentage are not
        // read at all.
        if (nearbyBiome.leftBiome == BiomeID.None) return GetSurfaceLayer(biome, x, Region.Instance.surfaceLevel);
        else return Mathf.Lerp(GetSurfaceLayer(nearbyBiome.leftBiome, x, Region.Instance.surfaceLevel), GetSurfaceLayer(nearbyBiome.rightBiome, x, Region.Instance.surfaceLevel), nearbyBiome.percentage);
    }
    /// <summary>
    /// Same blend as the overload above, but GetNearbyBiome and surfaceLevel come from the given
    /// RegionGenerator, so the result follows that generator's data rather than Region.Instance.
    /// </summary>
    public static float SurfaceLayer(BiomeID biome, int x, RegionGenerator rg)
    {
        NearbyBiome nearbyBiome = rg.GetNearbyBiome(x);
        if (nearbyBiome.leftBiome == BiomeID.None) return GetSurfaceLayer(biome, x, rg.surfaceLevel);
        else return Mathf.Lerp(GetSurfaceLayer(nearbyBiome.leftBiome, x, rg.surfaceLevel), GetSurfaceLayer(nearbyBiome.rightBiome, x, rg.surfaceLevel), nearbyBiome.percentage);
    }
    /// <summary>
    /// Takes the higher of the blended surface height and low-layer height, so the low layer
    /// becomes the top wherever it rises above the surface layer. Example: surface 62 and low layer
    /// 70 give 70.
    /// </summary>
    public static float SurfaceLayerIncludeLowLayer(BiomeID biome, int x)
    {
        return Mathf.Max(SurfaceLayer(biome, x), LowLayer(biome, x));
    }
    /// <summary>
    /// RegionGenerator variant of the max above; both heights are read from the same generator.
    /// </summary>
    public static float SurfaceLayerIncludeLowLayer(BiomeID biome, int x, RegionGenerator rg)
    {
        return Mathf.Max(SurfaceLayer(biome, x, rg), LowLayer(biome, x, rg));
    }
    /// <summary>
    /// Unblended surface height for one biome. Each case adds Simplex1D terms, each landing in
    /// 0..mag when the noise stays in -1..1, to a shift of surfaceLevel. Grasslands: magnitudes
    /// 10+25+15 = 50 with shift -10, so heights span surfaceLevel-10 to surfaceLevel+40. The
    /// trailing '- 00' subtracts zero. Any biome without a case, None included, returns 0.
    /// </summary>
    private static float GetSurfaceLayer(BiomeID biome, int x, int surfaceLevel)
    {
        switch (biome)
        {
            case BiomeID.Grasslands:
                return Simplex1D(x, 100f, 10f) + Simplex1D(x, 120f, 25f) + Simplex1D(x, 90f, 15f) + (surfaceLevel - 10) - 00;
            case BiomeID.Desert:
                // The fourth term has scale 20, so it changes faster along x than the others.
                // Total magnitude 64 with shift -15 gives surfaceLevel-15 to +49.
                return Simplex1D(x, 100f, 10f) + Simplex1D(x, 120f, 25f) + Simplex1D(x, 90f, 15f) + Simplex1D(x, 20f, 14f) + (surfaceLevel - 15) - 00;
            case BiomeID.Tundra:
                // Tundra: magnitudes 8+12+15 = 35 with shift -8, so heights span surfaceLevel-8 to
                // +27.
                return Simplex1D(x, 130f, 8f) + Simplex1D(x, 80f, 12f) + Simplex1D(x, 40f, 15f) + (surfaceLevel - 8);
            case BiomeID.Arctic:
                // Arctic uses exactly the Grasslands terms, so both give the same height at the
                // same x, and a border between them leaves the height unchanged.
                return Simplex1D(x, 100f, 10f) + Simplex1D(x, 120f, 25f) + Simplex1D(x, 90f, 15f) + (surfaceLevel - 10);
            case BiomeID.ArcticCoast:
                // ArcticCoast: 10+15 = 25 with shift -6, so heights span surfaceLevel-6 to +19.
                return Simplex1D(x, 100f, 10f) + Simplex1D(x, 140f, 15f) + (surfaceLevel - 6);
            case BiomeID.Beach:
                // Beach has the same span as ArcticCoast, but its second term uses scale 300, so
                // that part drifts more slowly along x.
                return Simplex1D(x, 100f, 10f) + Simplex1D(x, 300f, 15f) + (surfaceLevel - 6) - 00;
            case BiomeID.GrovePineForest:
            // Both forest biomes share one case: 7+13 = 20 added to surfaceLevel with no shift, so
            // heights span surfaceLevel to +20.
            case BiomeID.BirchTreeForest:
                return Simplex1D(x, 100f, 7f) + Simplex1D(x, 120f, 13f) + surfaceLevel;
            case BiomeID.Taiga:
                // Taiga repeats the forest formula, so a forest–Taiga border blends between
                // identical heights.
                return Simplex1D(x, 100f, 7f) + Simplex1D(x, 120f, 13f) + surfaceLevel;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Lower-layer height at column x, blended across biome borders the same way as SurfaceLayer
    /// and read through Region.Instance.
    /// </summary>
    public static float LowLayer(BiomeID biome, int x)
    {
        NearbyBiome nearbyBiome = Region.Instance.GetNearbyBiome(x);
        if (nearbyBiome.leftBiome == BiomeID.None) return GetLowLayer(biome, x, Region.Instance.surfaceLevel);
        else return Mathf.Lerp(GetLowLayer(nearbyBiome.leftBiome, x, Region.Instance.surfaceLevel), GetLowLayer(nearbyBiome.rightBiome, x, Region.Instance.surfaceLevel), nearbyBiome.percentage);
    }
    /// <summary>
    /// RegionGenerator variant of LowLayer, with the same left/right blend.
    /// </summary>
    public static float LowLayer(BiomeID biome, int x, RegionGenerator rg)
    {
        NearbyBiome nearbyBiome = rg.GetNearbyBiome(x);
        if (nearbyBiome.leftBiome == BiomeID.None) return GetLowLayer(biome, x, rg.surfaceLevel);
        else return Mathf.Lerp(GetLowLayer(nearbyBiome.leftBiome, x, rg.surfaceLevel), GetLowLayer(nearbyBiome.rightBiome, x, rg.surfaceLevel), nearbyBiome.percentage);
    }
    /// <summary>
    /// Unblended lower-layer height per biome, built like GetSurfaceLayer but with deeper shifts.
    /// Grasslands: 15+45+10 = 70 with shift -30, so heights span surfaceLevel-30 to +40. That
    /// reaches the same top as the Grasslands surface, so SurfaceLayerIncludeLowLayer may pick
    /// either one.
    /// </summary>
    private static float GetLowLayer(BiomeID biome, int x, int surfaceLevel)
    {
        switch (biome)
        {
            case BiomeID.Grasslands:
                return Simplex1D(x, 130f, 15f) + Simplex1D(x, 80f, 45f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 30);
            case BiomeID.Desert:
                // Desert matches the Grasslands low layer exactly.
                return Simplex1D(x, 130f, 15f) + Simplex1D(x, 80f, 45f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 30) - 00;
            case BiomeID.Tundra:
                // Tundra reuses the three terms Grasslands uses for its surface, with shift -15: a
                // span of surfaceLevel-15 to +35.
                return Simplex1D(x, 100f, 10f) + Simplex1D(x, 120f, 25f) + Simplex1D(x, 90f, 15f) + (surfaceLevel - 15);
            case BiomeID.Arctic:
                // Arctic matches Grasslands here as well.
                return Simplex1D(x, 130f, 15f) + Simplex1D(x, 80f, 45f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 30) - 00;
            case BiomeID.ArcticCoast:
                // ArcticCoast: 10+45+10 = 65 with shift -40, so heights span surfaceLevel-40 to
                // +25.
                return Simplex1D(x, 130f, 10f) + Simplex1D(x, 80f, 45f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 40);
            case BiomeID.Beach:
                // Beach equals ArcticCoast.
                return Simplex1D(x, 130f, 10f) + Simplex1D(x, 80f, 45f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 40);
            case BiomeID.GrovePineForest:
            case BiomeID.BirchTreeForest:
                // Forests: 15+25+10 = 50 with shift -40, so heights span surfaceLevel-40 to +10.
                // That tops out below the forest surface's highest value of +20.
                return Simplex1D(x, 130f, 15f) + Simplex1D(x, 80f, 25f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 40);
            case BiomeID.Taiga:
                return Simplex1D(x, 130f, 15f) + Simplex1D(x, 80f, 25f) + Simplex1D(x, 20f, 10f) + (surfaceLevel - 40);
            default:
                // Unlisted biomes give 0, as in GetSurfaceLayer.
                return 0;
        }
    }

    /// <summary>
    /// Drops chunk items that no longer pass their placement checks. The loop runs from the last
    /// index down, so RemoveAt only shifts items already visited. Counting upward would skip the
    /// item after each removal. An item is kept only when CheckNeededBlocks is not -1 and
    /// CheckMarkedBlocks succeeds.
    /// </summary>
    public static void ClearItems(ChunkB chunk, RegionGenerator rg)
    {
        
        for (int i = chunk.items.Count - 1; i >= 0; i--)
        {
            WorldItemB w = chunk.items[i];
            // The item itself is passed to CheckMarkedBlocks here, whereas every new placement in
            // this class passes null.
            if (chunk.CheckNeededBlocks(w.misc.neededBlocks, w.x, w.y) == -1 || !chunk.CheckMarkedBlocks(w.misc.markedBlocks, w.x, w.y, w))
            {
                chunk.items.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Fills a chunk's items and entities cell by cell, turning local x,y into world coordinates
    /// with chunkId*32. A cell that TryGetMapData finds is restored from that data and gets no
    /// procedural roll. Any other cell below surfaceLevel+60 goes to the routine for its biome.
    /// Those routines seed their rolls from the cell's own world coordinates, so a cell's outcome
    /// does not depend on the scan order.
    /// </summary>
    public static void GenerateItemsAndEntities(ChunkB chunk, RegionGenerator rg)
    {
        for (int x = 0; x < 32; x++)
        {
            // Within each column, y runs from 31 down to 0.
            for (int y = 31; y >= 0; y--)
            {
                // Example: chunkId (2,-1) with x=5, y=10 gives world cell (69,-22).
                int n1 = x + chunk.chunkId.x * 32;
                int n2 = y + chunk.chunkId.y * 32;

                if (rg.TryGetMapData(new Vector2i(n1, n2), out MapBlockData data, out MapLocation location))
                {
                    // Item restore and entity restore each have their own try, so a bad item
                    // buffer still lets the cell's entity load, and the reverse.
                    try
                    {
                        if (data.item != null)
                        {
                            // data.item holds the item's serialized bytes. The using block
                            // disposes the reader as soon as the item is read.
                            using (BinaryReader br = new BinaryReader(new MemoryStream(data.item)))
                            {
                                WorldItemB loadedItem = WorldItemB.LoadFromStream(br, rg);
                                // SetItem gets local coordinates here, while the entity below gets
                                // world ones.
                                chunk.SetItem(x, y, loadedItem);
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // ToString logs the stack trace as well; the biome routines that catch for
                        // themselves log only e.Message.
                        Debug.LogError(e.ToString());
                    }
                    try
                    {
                        // Entities are only ever created from stored data; no procedural path in
                        // this class creates one.
                        if (data.entity != null)
                        {
                            EntityB entity = new EntityB(data.entity, n1, n2, location.location);
                            chunk.AddEntity(entity);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
                else
                {
                    // Cells at or above surfaceLevel+60 get no procedural items. Example:
                    // surfaceLevel 200 skips ry 260 and up. The stored-data branch above has no
                    // such limit.
                    if (chunk.chunkId.y * 32 + y >= rg.surfaceLevel + 60)
                        continue;

                    // One try wraps the biome call, so an exception in one cell is logged and the
                    // scan carries on with the next cell.
                    try
                    {
                        // The biome is looked up for each cell from world coordinates, so a chunk
                        // that spans a border runs several routines. Biomes without a case here
                        // get no procedural items.
                        switch (rg.GetBiome(chunk.chunkId.x * 32 + x, chunk.chunkId.y * 32 + y))
                        {
                            case BiomeID.Grasslands:
                                GrasslandsItemGeneration(chunk, x, y, rg);
                                break;
                            case BiomeID.Desert:
                                DesertItemGeneration(chunk, x, y, rg);
                                break;
                            case BiomeID.Tundra:
                                TundraItemGeneration(chunk, x, y, rg);
                                break;
                            case BiomeID.GrovePineForest:
                                GrovePineForestItemGeneration(chunk, x, y, rg);
                                break;
                            case BiomeID.BirchTreeForest:
                                BirchTreeForestItemGeneration(chunk, x, y, rg);
                                break;
                            case BiomeID.Taiga:
                                TaigaItemGeneration(chunk, x, y, rg);
                                break;
                            // Arctic and ArcticCoast share one item routine.
                            case BiomeID.Arctic:
                            case BiomeID.ArcticCoast:
                                ArcticItemGeneration(chunk, x, y, rg);
                                break;
                            case BiomeID.Beach:
                                BeachItemGeneration(chunk, x, y, rg);
                                break;
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError(e.ToString());
                    }
                }
                
                
                
            }
        }
    }
    /// <summary>
    /// Desert item rules for one cell, tested against surfaceLevels[rx] in two bands. The surface
    /// band covers ry from surfaceLevel to surfaceLevel+1. The cave band covers ry below
    /// surfaceLevel-10, and also needs ry &gt; 100 and rx more than 16 cells in from either edge of
    /// rg.width. Cells between the two bands get nothing.
    /// </summary>
    private static void DesertItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        int rx = chunk.chunkId.x * 32 + x;
        int ry = chunk.chunkId.y * 32 + y;

        // surfaceLevels is indexed by the world column rx, so rx must be a valid index into it.
        float surfaceLevel = rg.surfaceLevels[rx];

        // Seeded per cell from rg.seed times Utils.GetSeed(rx, ry), so the same seed and cell
        // always roll the same numbers. In C#'s default unchecked context the int product wraps on
        // overflow rather than throwing. Rolls are drawn in code order, so adding, removing or
        // reordering a roll shifts every later outcome for that cell.
        System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

        // With surfaceLevel 150.4 the band holds only ry 151, since 150 < 150.4 and 152 > 151.4.
        // With a whole-number level such as 150 it holds two rows, 150 and 151.
        if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
        {
            // Only empty cells take items. After this return, currentBlock is None on every path
            // below, so each branch is decided by the block beneath and its roll.
            if (chunk.blocks[x, y] != (ushort)BlockID.None)
                return;

            // The four chances below sit in separate if blocks rather than an else chain. One cell
            // may therefore attempt several placements, each going through its own checks.
            float dstChance = 0.03f;
            float g1Chance = 0.06f;
            float g2Chance = 0.05f;
            float cactusChance = 0.03f;

            ushort currentBlock = chunk.blocks[x, y];
            Misc misc;
            // 'bellow' is the block at y-1, directly beneath the cell.
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            if (currentBlock == (ushort)BlockID.None)
            {
                if (bellowBlock == BlockID.Sand || bellowBlock == BlockID.Sandstone)
                {
                    if (Utils.Random01(r) <= dstChance)
                    {
                        // Utils.RandomRange picks an index from the range using the same Random,
                        // and the entry is cast to Misc.
                        misc = rg.items[Utils.RandomRange(5047, 5051, r)] as Misc;
                        // This check repeats throughout the file: place only when
                        // CheckNeededBlocks does not return -1 and CheckMarkedBlocks passes with
                        // no existing item (null).
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                    }
                }
            }

            if (currentBlock == (ushort)BlockID.None)
            {
                // This roll also accepts Dirt below, which the first roll does not.
                if (bellowBlock == BlockID.Sand || bellowBlock == BlockID.Sandstone || bellowBlock == BlockID.Dirt)
                {
                    if (Utils.Random01(r) <= g2Chance)
                    {
                        misc = rg.items[Utils.RandomRange(5039, 5043, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                    }
                }

            }
            // Any non-empty block below is enough for this roll and the next one.
            if (currentBlock == (ushort)BlockID.None && bellowBlock != BlockID.None)
            {
                if (Utils.Random01(r) <= g1Chance)
                {
                    misc = rg.items[Utils.RandomRange(5043, 5047, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                }
            }
            if (currentBlock == (ushort)BlockID.None && bellowBlock != BlockID.None)
            {
                if (Utils.Random01(r) <= cactusChance)
                {
                    // A fixed index, with no random pick among items.
                    misc = rg.items[5194] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                }
            }

        }
        else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
        {
            // Cave band: a single roll chooses between options by cumulative thresholds.
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            // upper is the block at y+1, directly above the cell.
            BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

            float treeChance = 0.05f;
            float shroomChance = 0.4f;
            float vineChance = 0.05f;
            float hangMShroomChance = 0.3f;

            // One roll feeds both tiers: roll ≤ 0.05 takes the first pick, and 0.05 < roll ≤ 0.4
            // the second, which gives the second a 35% chance. Example: roll 0.2 skips the first
            // and takes the second.
            float roll = Utils.Random01(r);

            Misc misc;
            // A cell with stone directly above is tested first, so a one-cell gap with stone both
            // above and below only ever takes this branch.
            if (currentBlock == BlockID.None && upperBlock == BlockID.Stone)
            {
                if (roll <= treeChance)
                {
                    // Utils.RandomArray picks one entry from the listed indices.
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5411, 5412 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= shroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5402, 5411, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.Stone)
            {
                // The below-stone tiers share the same roll: 5% for the first, then 0.05 < roll ≤
                // 0.3 for a 25% chance.
                if (roll <= vineChance)
                {
                    misc = rg.items[5432] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= hangMShroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5423, 5432, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
    }


    /// <summary>
    /// Grasslands item rules, with the same two bands and per-cell seed as the desert routine. The
    /// whole body sits in a try that logs e.Message, so any exception ends only this cell's work.
    /// </summary>
    private static void GrasslandsItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        try
        {
            int rx = chunk.chunkId.x * 32 + x;
            int ry = chunk.chunkId.y * 32 + y;

            float surfaceLevel = rg.surfaceLevels[rx];

            System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

            if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
            {
                if (chunk.blocks[x, y] != (ushort)BlockID.None)
                    return;

                // The surface options form one else-if chain, so at most one of the first six
                // branches places. The roots check after the chain is independent and can fire as
                // well.
                float flowerChance = 0.015f;
                float mushroomChance = 0.08f;
                float g1Chance = 0.03f;
                float g2Chance = 0.05f;
                float smallGrassChance = 0.08f;
                float smallPlantChance = 0.02f;
                float bigPlantChance = 0.04f;
                float rootsChance = 0.6f;

                Misc misc;
                BlockID currentBlock = (BlockID)chunk.blocks[x, y];
                BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
                // The flower branch needs dirt under this cell and under the cell to its right,
                // with the right cell empty. Because && stops at the first false test, a roll is
                // drawn only when the block tests before it pass. A cell whose right neighbour is
                // filled draws neither the flower roll nor the mushroom roll, and goes straight to
                // the smallGrass test.
                if (currentBlock == BlockID.None && bellowBlock == BlockID.Dirt &&
                    rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.Dirt &&
                    Utils.Random01(r) < flowerChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] {5202, 5197, 5207, 5216}, r)] as Misc;
                    // Flowers are placed with SetItem's fifth argument true; the other placements
                    // in this method pass false.
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, true, false, true);
                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Dirt &&
                    rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.Dirt &&
                    Utils.Random01(r) < mushroomChance)
                {
                    // A second roll picks a list tier: below 0.1 the first list (10%), 0.1 to 0.25
                    // the second (15%), otherwise the third (75%). Example: 0.18 picks the second
                    // list.
                    float random = Utils.Random01(r);
                    if (random < 0.1)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5069, 5070, 5073, 5074, 5077, 5078, 5081, 5082 }, r)] as Misc;
                    }
                    else if (random < 0.25)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5067, 5068, 5071, 5072, 5075, 5076, 5079, 5080, 5053, 5054, 5055, 5056, 5083, 5084, 5088, 5089, 5059, 5060, 5061, 5062, 5093, 5094, 5097, 5098 }, r)] as Misc;
                    }
                    else
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5022, 5023, 5051, 5052, 5057, 5058, 5085, 5086, 5087, 5090, 5091, 5092, 5063, 5064, 5065, 5066, 5095, 5096, 5099, 5100 }, r)] as Misc;
                    }
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Dirt && Utils.Random01(r) < smallGrassChance)
                {
                    misc = rg.items[Utils.RandomRange(5013, 5022, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                }
                else if (currentBlock == BlockID.None && bellowBlock != BlockID.None && Utils.Random01(r) < g1Chance)
                {
                    misc = rg.items[Utils.RandomRange(5009, 5013, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Dirt && Utils.Random01(r) < g2Chance)
                {
                    misc = rg.items[Utils.RandomRange(5005, 5009, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Dirt)
                {
                    // Two rolls in sequence: 2% for the first pick, then, only if that misses, a
                    // new 4% roll for the second. That comes to about 3.9% overall (0.98 × 0.04).
                    if (Utils.Random01(r) < smallPlantChance)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5223, 5224 }, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (Utils.Random01(r) < bigPlantChance)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5329, 5330 }, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                }
                // Roots need GreenGrass coverage on the block below, and blocks with values above
                // zero below-left and below-right. The test runs even if the chain above already
                // placed an item in this cell.
                if (currentBlock == BlockID.None && rg.GetCoverage(chunk, x, y - 1) == CoverageID.GreenGrass && rg.GetBlock(chunk, x - 1, y - 1) > 0 && 
                        rg.GetBlock(chunk, x + 1, y - 1) > 0)
                {
                    if (Utils.Random01(r) < rootsChance)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5356, 5433, 5434 }, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        {
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                        }
                    }
                }
            }
            else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
            {
                // Same cave layout as the desert routine, with different item indices and a third
                // tier.
                BlockID currentBlock = (BlockID)chunk.blocks[x, y];
                BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
                BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

                float treeChance = 0.05f;
                float shroomChance = 0.4f;
                float vineChance = 0.05f;
                float hangMShroomChance = 0.3f;
                float randomShroom = 0.42f;

                float roll = Utils.Random01(r);

                Misc misc;
                if (currentBlock == BlockID.None && upperBlock == BlockID.Stone)
                {
                    if (roll <= treeChance)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5304, 5305 }, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (roll <= shroomChance)
                    {
                        misc = rg.items[Utils.RandomRange(5295, 5304, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (Utils.Random01(r) <= randomShroom)
                    {
                        misc = rg.items[Utils.RandomRange(5340, 5347, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Stone)
                {
                    if (roll <= vineChance)
                    {
                        misc = rg.items[5315] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (roll <= hangMShroomChance)
                    {
                        misc = rg.items[Utils.RandomRange(5306, 5315, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                }
            }
        }
        catch(System.Exception e)
        {
            Debug.LogError(e.Message);
        }
    }
    
    /// <summary>
    /// Taiga item rules. Surface items look for DarkDirt below and DarkGreenGrass coverage, and the
    /// cave band repeats the Grasslands cave rules.
    /// </summary>
    private static void TaigaItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        int rx = chunk.chunkId.x * 32 + x;
        int ry = chunk.chunkId.y * 32 + y;

        float surfaceLevel = rg.surfaceLevels[rx];

        System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

        if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
        {
            if (chunk.blocks[x, y] != (ushort)BlockID.None)
                return;

            float grass1Chance = 0.3f;
            float grass2Chance = 0.03f;
            float smallGrassChance = 0.3f;
            float smallPlantChance = 0.05f;
            float rootShroomChance = 0.6f;

            Misc misc;
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            // Simplex1D(rx, 8, 25) depends only on the column, so this branch is open only in
            // stretches of columns where that value is above 12, i.e. 13..25 of its 0..25 range.
            if (Simplex1D(rx, 8f, 25f) > 12f && currentBlock == BlockID.None && bellowBlock == BlockID.DarkDirt &&
                   rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.DarkDirt &&
                   Utils.Random01(r) < grass1Chance)
            {
                // 15% of these placements use the first list and the rest use the second.
                if (Utils.Random01(r) < 0.15f)
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5122, 5118, 5123, 5119 }, r)] as Misc;
                else
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5114, 5110, 5115, 5111 }, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                {                           
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.DarkDirt && Utils.Random01(r) < smallGrassChance)
            {
                // Outside those stretches, or when the 30% roll misses, the 30% smallGrass roll
                // comes next.
                misc = rg.items[Utils.RandomRange(5013, 5022, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

            }
            else if (currentBlock == BlockID.None && bellowBlock != BlockID.None && Utils.Random01(r) < grass2Chance)
            {
                // Any block below qualifies for this roll.
                misc = rg.items[Utils.RandomRange(5009, 5013, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.DarkDirt)
            {
                // In the last branch a 5% roll comes first. The rootShroom branch runs only when
                // that misses, and its own roll is drawn last, after the coverage and neighbour
                // tests pass.
                if (Utils.Random01(r) < smallPlantChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5223, 5224 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (rg.GetCoverage(chunk, x, y - 1) == CoverageID.DarkGreenGrass && rg.GetBlock(chunk, x - 1, y - 1) > 0 &&
                        rg.GetBlock(chunk, x + 1, y - 1) > 0 && Utils.Random01(r) < rootShroomChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5442, 5443, 5444 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
        else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
        {
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

            float treeChance = 0.05f;
            float shroomChance = 0.4f;
            float vineChance = 0.05f;
            float hangMShroomChance = 0.3f;
            float randomShroom = 0.42f;

            // The cave rules match Grasslands: one shared roll, plus a fresh 42% roll for the
            // third tier.
            float roll = Utils.Random01(r);

            Misc misc;
            if (currentBlock == BlockID.None && upperBlock == BlockID.Stone)
            {
                if (roll <= treeChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5304, 5305 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= shroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5295, 5304, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (Utils.Random01(r) <= randomShroom)
                {
                    misc = rg.items[Utils.RandomRange(5340, 5347, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.Stone)
            {
                if (roll <= vineChance)
                {
                    misc = rg.items[5315] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= hangMShroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5306, 5315, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
    }

    /// <summary>
    /// Grove pine forest item rules, keyed on ForestDirt below. The surface chain uses high chances
    /// (up to 0.75), so empty cells on ForestDirt get an attempt often.
    /// </summary>
    private static void GrovePineForestItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        int rx = chunk.chunkId.x * 32 + x;
        int ry = chunk.chunkId.y * 32 + y;

        float surfaceLevel = rg.surfaceLevels[rx];

        System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

        if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
        {
            if (chunk.blocks[x, y] != (ushort)BlockID.None)
                return;

            float flowerChance = 0.015f;
            float grass1Chance = 0.35f;
            float grass2Chance = 0.03f;
            float smallGrassChance = 0.05f;
            float bigGrassChance = 0.75f;
            float smallPlantChance = 0.2f;
            float rootsChance = 0.25f;

            Misc misc;
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            // Flower and grass1 need ForestDirt under this cell and under the right-hand cell,
            // with the right cell empty.
            if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt &&
                   rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.ForestDirt &&
                   Utils.Random01(r) < flowerChance)
            {
                misc = rg.items[Utils.RandomArray<int>(new int[] { 5202, 5197, 5207, 5216 }, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, true, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt &&
                   rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.ForestDirt &&
                   Utils.Random01(r) < grass1Chance)
            {
                // Tiered pick as in Grasslands (below 0.1, 0.1 to 0.25, otherwise), drawing from
                // shorter lists.
                float random = Utils.Random01(r);
                if (random < 0.1)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5069, 5070, 5073, 5074, 5077, 5078, 5081, 5082 }, r)] as Misc;
                }
                else if (random < 0.25)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5067, 5068, 5071, 5072, 5075, 5076, 5079, 5080, 5053, 5054, 5055, 5056, 5083, 5084, 5088, 5089 }, r)] as Misc;
                }
                else
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5022, 5023, 5051, 5052, 5057, 5058, 5085, 5086, 5087, 5090, 5091, 5092 }, r)] as Misc;
                }
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt && Utils.Random01(r) < bigGrassChance)
            {
                // With 75% on this branch, the later ForestDirt branches run only for the quarter
                // of cells that reach it and miss.
                misc = rg.items[Utils.RandomRange(5013, 5022, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

            }
            else if (currentBlock == BlockID.None && bellowBlock != BlockID.None && Utils.Random01(r) < grass2Chance)
            {
                // Any block below qualifies for this roll.
                misc = rg.items[Utils.RandomRange(5009, 5013, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt && Utils.Random01(r) < smallGrassChance)
            {
                misc = rg.items[Utils.RandomRange(5005, 5009, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt)
            {
                // Last ForestDirt branch: first 20%, then a fresh 25% roll. After that, with no
                // roll at all, it places whenever the block below has DarkGreenGrass coverage and
                // both lower neighbours are above zero.
                if (Utils.Random01(r) < smallPlantChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5223, 5224 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if(Utils.Random01(r) < rootsChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5329, 5330 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if(rg.GetCoverage(chunk,x,y-1) == CoverageID.DarkGreenGrass && rg.GetBlock(chunk, x - 1, y - 1) > 0 &&
                        rg.GetBlock(chunk, x + 1, y - 1) > 0)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5442, 5443, 5444 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
        else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
        {
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

            float treeChance = 0.05f;
            float shroomChance = 0.4f;
            float vineChance = 0.05f;
            float hangMShroomChance = 0.3f;
            float randomShroom = 0.42f;

            // The cave rules match Grasslands, including the 42% third tier.
            float roll = Utils.Random01(r);

            Misc misc;
            if (currentBlock == BlockID.None && upperBlock == BlockID.Stone)
            {
                if (roll <= treeChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5304, 5305 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= shroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5295, 5304, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (Utils.Random01(r) <= randomShroom)
                {
                    misc = rg.items[Utils.RandomRange(5340, 5347, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.Stone)
            {
                if (roll <= vineChance)
                {
                    misc = rg.items[5315] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= hangMShroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5306, 5315, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
    }
    /// <summary>
    /// Birch forest item rules, shaped like the grove pine routine but with their own grass lists
    /// and OrangeGrass coverage in the final branch.
    /// </summary>
    private static void BirchTreeForestItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        int rx = chunk.chunkId.x * 32 + x;
        int ry = chunk.chunkId.y * 32 + y;

        float surfaceLevel = rg.surfaceLevels[rx];

        System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

        if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
        {
            if (chunk.blocks[x, y] != (ushort)BlockID.None)
                return;

            float flowerChance = 0.015f;
            float grass1Chance = 0.28f;
            float grass2Chance = 0.1f;
            float bigGrassChance = 0.8f;
            float smallPlantChance = 0.2f;
            float rootsChance = 0.25f;

            Misc misc;
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt &&
                   rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.ForestDirt &&
                   Utils.Random01(r) < flowerChance)
            {
                misc = rg.items[Utils.RandomArray<int>(new int[] { 5202, 5197, 5207, 5216 }, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, true, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt &&
                   rg.GetBlock(chunk, x + 1, y) == BlockID.None && rg.GetBlock(chunk, x + 1, y - 1) == BlockID.ForestDirt &&
                   Utils.Random01(r) < grass1Chance)
            {
                // 15% of these placements use the first list and 85% use the second.
                if (Utils.Random01(r) < 0.15f)
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5242, 5246, 5243, 5247, 5244, 5248, 5245, 5249 }, r)] as Misc;
                else
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5250, 5254, 5251, 5255, 5252, 5256, 5253, 5257 }, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                {
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && bellowBlock != BlockID.None && Utils.Random01(r) < grass2Chance)
            {
                misc = rg.items[Utils.RandomRange(5009, 5013, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt && Utils.Random01(r) < bigGrassChance)
            {
                // bigGrass at 80%, picking from its own index range.
                misc = rg.items[Utils.RandomRange(5258, 5266, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.ForestDirt)
            {
                // The same 20% / 25% / coverage sequence as the grove pine routine, keyed on
                // OrangeGrass.
                if (Utils.Random01(r) < smallPlantChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5223, 5224 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (Utils.Random01(r) < rootsChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5329, 5330 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (rg.GetCoverage(chunk, x, y - 1) == CoverageID.OrangeGrass && rg.GetBlock(chunk, x - 1, y - 1) > 0 &&
                        rg.GetBlock(chunk, x + 1, y - 1) > 0)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5445, 5446, 5447 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
        else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
        {
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

            float treeChance = 0.05f;
            float shroomChance = 0.4f;
            float vineChance = 0.05f;
            float hangMShroomChance = 0.3f;
            float randomShroom = 0.42f;

            // The cave rules match Grasslands, including the 42% third tier.
            float roll = Utils.Random01(r);

            Misc misc;
            if (currentBlock == BlockID.None && upperBlock == BlockID.Stone)
            {
                if (roll <= treeChance)
                {
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5304, 5305 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= shroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5295, 5304, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (Utils.Random01(r) <= randomShroom)
                {
                    misc = rg.items[Utils.RandomRange(5340, 5347, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.Stone)
            {
                if (roll <= vineChance)
                {
                    misc = rg.items[5315] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= hangMShroomChance)
                {
                    misc = rg.items[Utils.RandomRange(5306, 5315, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
    }


    /// <summary>
    /// Item rules for Arctic and ArcticCoast. The surface height comes from
    /// rg.GetSurfaceWithLowLayer rather than the surfaceLevels array, and caves are keyed on Ice
    /// instead of Stone.
    /// </summary>
    private static void ArcticItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        int rx = chunk.chunkId.x * 32 + x;
        int ry = chunk.chunkId.y * 32 + y;

        float surfaceLevel = rg.GetSurfaceWithLowLayer(rx);

        System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

        // The band is still two rows, but it is measured from that combined height.
        if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
        {
            if (chunk.blocks[x, y] != (ushort)BlockID.None)
                return;

            float grassChance = 0.1f;

            ushort currentBlock = (chunk.blocks[x, y]);
            Misc misc;
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            // A single 10% roll, which an empty block or ThinIce below rules out.
            if (currentBlock == (ushort)BlockID.None && bellowBlock != BlockID.None && bellowBlock != BlockID.ThinIce && Utils.Random01(r) < grassChance)
            {
                misc = rg.items[Utils.RandomRange(5102, 5106, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
        }
        else if (ry < surfaceLevel - 10 && rx > 16 && rx < rg.width - 16)
        {
            // Unlike the other routines, this cave band has no ry > 100 bound. Only ry <
            // surfaceLevel-10 and the 16-cell edge margins limit it, so it reaches every deeper
            // row.
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

            float treeChance = 0.05f;
            float shroomChance = 0.4f;
            float vineChance = 0.05f;
            float hangMShroomChance = 0.3f;

            float roll = Utils.Random01(r);

            Misc misc;
            // There is no third tier here: a roll above 0.4 under ice places nothing.
            if (currentBlock == BlockID.None && upperBlock == BlockID.Ice)
            {
                if (roll <= treeChance)
                {
                    int iceItem = Utils.RandomArray<int>(new int[] { 5393, 5394 }, r);
                    misc = rg.items[iceItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= shroomChance)
                {
                    int iceItem = Utils.RandomRange(5384, 5393, r);
                    misc = rg.items[iceItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }

            }
            else if (currentBlock == BlockID.None && bellowBlock == BlockID.Ice)
            {
                if (roll <= vineChance)
                {
                    // A fixed index for the first tier under ice.
                    int vineItem = 5422;
                    misc = rg.items[vineItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= hangMShroomChance)
                {
                    int vineItem = Utils.RandomRange(5413, 5422, r);
                    misc = rg.items[vineItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
    }

    /// <summary>
    /// Tundra item rules. Like the Arctic routine, it uses the combined surface height. Its caves
    /// accept Stone, Permafrost or Ice and choose item lists by which one is present.
    /// </summary>
    private static void TundraItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        int rx = chunk.chunkId.x * 32 + x;
        int ry = chunk.chunkId.y * 32 + y;

        float surfaceLevel = rg.GetSurfaceWithLowLayer(rx);

        System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

        if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
        {
            if (chunk.blocks[x, y] != (ushort)BlockID.None)
                return;

            float g1Chance = 0.06f;
            float g2Chance = 0.04f;
            float smallPlantChance = 0.15f;

            Misc misc;
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            // This test checks only that the cell is empty, which the early return already
            // guarantees. The 15% roll is therefore drawn for every empty band cell, whatever lies
            // beneath, and placement then rests on the chunk checks.
            if (currentBlock == BlockID.None && Utils.Random01(r) < smallPlantChance)
            {
                misc = rg.items[Utils.RandomArray<int>(new int[] {5106,5107,5108,5109,5264,5265,5266,5019,5020,5021 }, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock != BlockID.None && Utils.Random01(r) < g1Chance)
            {
                // Next comes 6% with any block below, then 4% for a fixed index.
                misc = rg.items[Utils.RandomRange(5102, 5106, r)] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
            else if (currentBlock == BlockID.None && bellowBlock != BlockID.None && Utils.Random01(r) < g2Chance)
            {
                misc = rg.items[5331] as Misc;
                if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                    chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
            }
        }
        else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
        {
            BlockID currentBlock = (BlockID)chunk.blocks[x, y];
            BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
            BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

            float treeChance = 0.05f;
            float shroomChance = 0.4f;
            float vineChance = 0.05f;
            float hangMShroomChance = 0.3f;
            float randomShroom = 0.1f;

            float roll = Utils.Random01(r);

            Misc misc;
            // A ceiling of Stone, Permafrost or Ice. The switches below choose the lists, with
            // Stone and Permafrost sharing the same ones.
            if (currentBlock == BlockID.None && (upperBlock == BlockID.Stone || upperBlock == BlockID.Permafrost || upperBlock == BlockID.Ice))
            {
                if (roll <= treeChance)
                {
                    // Zero is only a starting value; the if above ensures one of the three cases
                    // matches.
                    int treeItem = 0;
                    switch (upperBlock)
                    {
                        case BlockID.Stone:
                            treeItem = Utils.RandomArray<int>(new int[] { 5304, 5305 }, r);
                            break;
                        case BlockID.Permafrost:
                            treeItem = Utils.RandomArray<int>(new int[] { 5304, 5305 }, r);
                            break;
                        case BlockID.Ice:
                            treeItem = Utils.RandomArray<int>(new int[] { 5393, 5394 }, r);
                            break;
                    }
                    misc = rg.items[treeItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= shroomChance)
                {
                    int shroomItem = 0;
                    switch (upperBlock)
                    {
                        case BlockID.Stone:
                            shroomItem = Utils.RandomRange(5295, 5304, r);
                            break;
                        case BlockID.Permafrost:
                            shroomItem = Utils.RandomRange(5295, 5304, r);
                            break;
                        case BlockID.Ice:
                            shroomItem = Utils.RandomRange(5384, 5393, r);
                            break;
                    }
                    misc = rg.items[shroomItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (Utils.Random01(r) <= randomShroom)
                {
                    // randomShroom is 0.1 here, so about 0.6 × 0.1 = 6% of ceiling cells reach
                    // this pick, whichever block is above.
                    misc = rg.items[Utils.RandomRange(5340, 5347, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (currentBlock == BlockID.None && (bellowBlock == BlockID.Stone || bellowBlock == BlockID.Permafrost || bellowBlock == BlockID.Ice))
            {
                // A floor of Stone, Permafrost or Ice, with the same tiers as before: 5%, then up
                // to 0.3.
                if (roll <= vineChance)
                {
                    int vineItem = 0;
                    switch (bellowBlock)
                    {
                        case BlockID.Stone:
                            vineItem = 5315;
                            break;
                        case BlockID.Permafrost:
                            vineItem = 5315;
                            break;
                        case BlockID.Ice:
                            vineItem = 5422;
                            break;
                    }
                    misc = rg.items[vineItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (roll <= hangMShroomChance)
                {
                    int vineItem = 0;
                    switch (bellowBlock)
                    {
                        case BlockID.Stone:
                            vineItem = Utils.RandomRange(5306, 5315, r);
                            break;
                        case BlockID.Permafrost:
                            vineItem = Utils.RandomRange(5306, 5315, r);
                            break;
                        case BlockID.Ice:
                            vineItem = Utils.RandomRange(5413, 5422, r);
                            break;
                    }
                    misc = rg.items[vineItem] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
        }
    }

    /// <summary>
    /// Beach item rules inside a try that logs e.Message. Its neighbour tests look left (x-1),
    /// where the grass and forest routines look right.
    /// </summary>
    private static void BeachItemGeneration(ChunkB chunk, int x, int y, RegionGenerator rg)
    {
        try
        {
            int rx = chunk.chunkId.x * 32 + x;
            int ry = chunk.chunkId.y * 32 + y;

            float surfaceLevel = rg.surfaceLevels[rx];

            System.Random r = new System.Random(rg.seed * Utils.GetSeed(rx, ry));

            if (ry >= surfaceLevel && ry <= surfaceLevel + 1)
            {
                if (chunk.blocks[x, y] != (ushort)BlockID.None)
                    return;

                float g1Chance = 0.028f;
                float g2Chance = 0.06f;
                float conch1Chance = 0.06f;
                float conch2Chance = 0.07f;
                float smallPlantChance = 0.1f;
                float randomPlants = 0.6f;


                Misc misc;
                BlockID currentBlock = (BlockID)chunk.blocks[x, y];
                BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
                // g1 is its own if, so its roll is drawn whenever its block tests pass. The g2
                // chain below runs whether or not g1 placed.
                if (currentBlock == BlockID.None && (bellowBlock == BlockID.Dirt || bellowBlock == BlockID.Sand) &&
                       rg.GetBlock(chunk, x - 1, y) == BlockID.None && (rg.GetBlock(chunk, x - 1, y - 1) == BlockID.Dirt || rg.GetBlock(chunk, x - 1, y - 1) == BlockID.Sand) &&
                       Utils.Random01(r) < g1Chance)
                {
                    // A fixed index, placed with SetItem's fifth argument true.
                    misc = rg.items[5501] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, true, false, true);
                }
                // g2 heads the else-if chain with the same block tests as g1 and a 6% roll.
                if (currentBlock == BlockID.None && (bellowBlock == BlockID.Dirt || bellowBlock == BlockID.Sand) &&
                       rg.GetBlock(chunk, x - 1, y) == BlockID.None && (rg.GetBlock(chunk, x - 1, y - 1) == BlockID.Dirt || rg.GetBlock(chunk, x - 1, y - 1) == BlockID.Sand) &&
                       Utils.Random01(r) < g2Chance)
                {
                    misc = rg.items[5502] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Sand &&
                  Utils.Random01(r) < conch2Chance)
                {
                    // Sand below only, with a 7% roll.
                    misc = rg.items[Utils.RandomRange(5354, 5356, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (currentBlock == BlockID.None && (bellowBlock == BlockID.Sand || bellowBlock == BlockID.Dirt)  && Utils.Random01(r) < smallPlantChance)
                {
                    // Sand or dirt below, with a 10% roll.
                    misc = rg.items[Utils.RandomRange(5013, 5022, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);

                }
                else if (currentBlock == BlockID.None && bellowBlock != BlockID.None &&
                    Utils.Random01(r) < conch1Chance)
                {
                    // Any block below, with a 6% roll taken from conch1Chance.
                    misc = rg.items[Utils.RandomRange(5009, 5013, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
                else if (currentBlock == BlockID.None && rg.GetCoverage(chunk, x, y - 1) == CoverageID.GreenGrass && rg.GetBlock(chunk, x - 1, y - 1) > 0 &&
                        rg.GetBlock(chunk, x + 1, y - 1) > 0 && Utils.Random01(r) < randomPlants)
                {
                    // Last option: GreenGrass coverage below, block values above zero on both
                    // lower sides, then a 60% roll.
                    misc = rg.items[Utils.RandomArray<int>(new int[] { 5356, 5433, 5434 }, r)] as Misc;
                    if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                        chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                }
            }
            else if (ry < surfaceLevel - 10 && ry > 100 && rx > 16 && rx < rg.width - 16)
            {
                BlockID currentBlock = (BlockID)chunk.blocks[x, y];
                BlockID bellowBlock = rg.GetBlock(chunk, x, y - 1);
                BlockID upperBlock = rg.GetBlock(chunk, x, y + 1);

                float treeChance = 0.05f;
                float shroomChance = 0.4f;
                float vineChance = 0.05f;
                float hangMShroomChance = 0.3f;
                float randomShroom = 0.42f;

                // The cave rules match Grasslands, including the 42% third tier.
                float roll = Utils.Random01(r);

                Misc misc;
                if (currentBlock == BlockID.None && upperBlock == BlockID.Stone)
                {
                    if (roll <= treeChance)
                    {
                        misc = rg.items[Utils.RandomArray<int>(new int[] { 5304, 5305 }, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (roll <= shroomChance)
                    {
                        misc = rg.items[Utils.RandomRange(5295, 5304, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (Utils.Random01(r) <= randomShroom)
                    {
                        misc = rg.items[Utils.RandomRange(5340, 5347, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                }
                else if (currentBlock == BlockID.None && bellowBlock == BlockID.Stone)
                {
                    if (roll <= vineChance)
                    {
                        misc = rg.items[5315] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                    else if (roll <= hangMShroomChance)
                    {
                        misc = rg.items[Utils.RandomRange(5306, 5315, r)] as Misc;
                        if (chunk.CheckNeededBlocks(misc.neededBlocks, x, y) != -1 && chunk.CheckMarkedBlocks(misc.markedBlocks, x, y, null))
                            chunk.SetItem(x, y, misc, SideDirection.Left, false, false, true);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    /// <summary>
    /// Decides whether world cell (x, y) is cave space. depth is the largest of three candidates.
    /// The first is two fBm terms added together minus 40. The second is a marble pattern (the
    /// higher of two, the second shifted 80 in y), active only where a gating fBm exceeds 40. The
    /// third is another marble pattern, gated by a different fBm above 50. The marble values reach
    /// at most 87 and 88.
    /// </summary>
    public static bool IsCave(int x, int y, BiomeID biome, RegionGenerator rg)
    {
        // The int overload of Mathf.Max is used, and its result is stored as a float.
        float depth = Mathf.Max(new int[] {fBmSimplex(x,y, 80f,30f, 100f, .5f,.65f,2) + fBmSimplex(x,y, 65f,15f, 100f, .5f,.65f,2) - 40, fBmSimplex(x,y, 130f,50f, 100f, .35f,.6f,3) > 40 ? Mathf.Max(MarbleNoise(x,y, 600f,12f,3f,256f,13f,87f),MarbleNoise(x,y+80, 612f,12f,3f,245f,13f,87f)) :0, fBmSimplex(x,y,70f,60f,100f, .25f,.5f,3) > 50 ? MarbleNoise(x,y, 15f,300f,3f,192f,13f,88f) : 0 });
        // Lerp(75, depth, t) = 75 + (depth-75)·t. t is Utils.Normalize of y between the column's
        // surface height and surfaceLevel-60, clamped to 0..1. The value therefore leans toward 75
        // at one end and toward depth at the other. At t = 0 the result is 75, which is never a
        // cave.
        float noise = Mathf.Lerp(75,depth,Mathf.Clamp01(Utils.Normalize(y, rg.surfaceLevels[x], rg.surfaceLevel - 60)));
        
        // A cell is cave when (depth-75)·t > 10. Example: t = 0.5 and depth 105 give 90, which is
        // cave. A marble value of 87 needs t above 10/12 ≈ 0.83.
        if (noise > 85)
            return true;
        return false;
    }

    /// <summary>
    /// Signed offset for biome borders. Four Simplex1D terms with magnitudes 60+25+10+15 = 110,
    /// minus 32, put the result in -32..78 when each term stays in 0..mag.
    /// </summary>
    public static int BiomeBorderDisplacement(int pos)
    {
        return Simplex1D(pos, 90f, 60f) + Simplex1D(pos, 45f, 25f) + Simplex1D(pos, 20f, 10f) + Simplex1D(pos, 10f, 15f) - 32;
    }

    /// <summary>
    /// Marble stripes: the sine's phase moves with x/xScale + y/yScale plus scaled turbulence, so
    /// stripes follow lines of equal phase. Abs of the sine times mag, truncated, gives 0..mag.
    /// Example: a phase sum of 6.5 with globalScale 13 gives sin(0.5π) = 1, the full mag.
    /// </summary>
    public static int MarbleNoise(float x, float y, float xScale, float yScale, float turbulencePower, float turbulenceSize, float globalScale, float mag)
    {
        return (int)(Mathf.Abs(Mathf.Sin(((x / xScale) + (y / yScale) + turbulencePower * Turbulence(x, y, turbulenceSize)) / globalScale * Mathf.PI)) * mag);
    }
    /// <summary>
    /// Sums simplex samples at sizes size, size/2, ... down to the last one that is ≥ 1, each
    /// weighted by its size, then divides by the starting size. Example: size 256 runs 9 times (256
    /// down to 1), while 245 runs 8 times and stops after 1.914. A size between 0 and 1 returns 0.
    /// </summary>
    public static float Turbulence(float x, float y, float size)
    {
        float value = 0.0f, initialSize = size;

        while (size >= 1)
        {
            // The weights add up to almost twice the starting size; for 256 they total 511, so the
            // result can reach about ±2 when each sample stays in -1..1.
            value += Simplex.Generate(x / size, y / size) * size; 
            size /= 2.0f;
        }

        return value / initialSize;
    }
    /// <summary>
    /// Fractal simplex noise. After x and y are scaled, each octave multiplies frequency by 1.8715
    /// and amplitude by 0.65, so the frequency and amplitude passed in apply only to the first
    /// octave. Example: .5 and .65 with 2 octaves sample at .5 and .93575, weighted .65 and .4225.
    /// Those weights total 1.0725, so the result can run past mag.
    /// </summary>
    public static int fBmSimplex(float x, float y, float xScale, float yScale, float mag, float frequency, float amplitude, int octaves, bool absolute = false)
    {
        float noise = 0.0f;
        x = x / xScale;
        y = y / yScale;

        for (int i = 0; i < octaves; i++)
        {
            noise += Simplex.Generate(x * frequency, y * frequency) * amplitude;
            frequency *= 1.8715f;
            amplitude *= 0.65f;
        }

        // absolute gives |noise|·mag; otherwise noise is moved from -1..1 toward 0..mag. Both are
        // truncated toward zero by the int cast.
        if (absolute)
        {
            return (int)Mathf.Abs(noise * mag);
        }
        else
        {
            // Example: noise 0.2 with mag 100 gives 60.
            return (int)(((noise + 1) * 0.5f) * mag);
        }
    }
    /// <summary>
    /// A single-sample 2D noise with the same output mapping as fBmSimplex.
    /// </summary>
    public static int Simplex2D(float x, float y, float xScale, float yScale, float mag, bool absolute = false)
    {
        float noise = Simplex.Generate(x / xScale, y / yScale);

        if (absolute)
        {
            return (int)Mathf.Abs(noise * mag);
        }
        else
        {
            return (int)(((noise + 1) * 0.5f) * mag);
        }
    }
    /// <summary>
    /// 1D noise mapped the same way as the 2D version; a larger scale spreads changes over a wider
    /// stretch of h. Example: noise -0.3 with mag 25 gives 0.35 × 25 = 8.75, truncated to 8.
    /// </summary>
    public static int Simplex1D(float h, float scale, float mag, bool absolute = false)
    {
        float noise = Simplex.Generate(h/scale);
        if (absolute)
        {
            return (int)Mathf.Abs(noise * mag);
        }
        else
        {
            return (int)(((noise + 1) * 0.5f) * mag);
        }
    }
}
