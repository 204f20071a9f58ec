/*
 * Builds the chunk's physics colliders, runs one step of its liquid simulation, and appends
 * per-vertex data to ChunkRenderer buffers. BuildCollider returns every pooled collider it made
 * last time, then scans cells row by row and merges solid runs into pooled colliders. FlowLiquid
 * reads committed masses in liquidMass, passes moved amounts to region.FlowLiquidMass or subtracts
 * them from newLiquidMass, and UpdateLiquidMass then commits newLiquidMass and flags this chunk
 * and nearby chunks. The mesh helpers fill a renderer's parallel lists one quad at a time, and
 * AddTriangles must follow the four vertices it indexes.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;

public partial class Chunk : MonoBehaviour
{
    /// <summary>
    /// Appends one quad's four UVs with z left at 0 and the atlas index in w, plus a wind weight
    /// per corner in uvs2.x.
    /// </summary>
    private void AddCoverageUVsNW(ChunkRenderer renderer, UV uv, Coverage coverage)
    {
        renderer.uvs.Add(new Vector4(uv.x1, uv.y1, 0, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x2, uv.y2, 0, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x3, uv.y3, 0, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x4, uv.y4, 0, uv.texIndex));

        // The NE variant uses the same four weights with the first two swapped and the last two
        // swapped, so the two variants mirror each other.
        renderer.uvs2.Add(new Vector2(coverage.windScale * 0.59f, 0));
        renderer.uvs2.Add(new Vector2(0, 0));
        renderer.uvs2.Add(new Vector2(coverage.windScale * 1.47f, 0));
        renderer.uvs2.Add(new Vector2(coverage.windScale * 0.89f, 0));
    }
    private void AddCoverageUVsNE(ChunkRenderer renderer, UV uv, Coverage coverage)
    {
        renderer.uvs.Add(new Vector4(uv.x1, uv.y1, 0, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x2, uv.y2, 0, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x3, uv.y3, 0, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x4, uv.y4, 0, uv.texIndex));

        renderer.uvs2.Add(new Vector2(0, 0));
        renderer.uvs2.Add(new Vector2(coverage.windScale * 0.59f, 0));
        renderer.uvs2.Add(new Vector2(coverage.windScale * 0.89f, 0));
        renderer.uvs2.Add(new Vector2(coverage.windScale * 1.47f, 0));
    }
    /// <summary>
    /// Writes one quad's texture data: uv coordinates in x and y, the block's texIndex in z and the
    /// uv's own texIndex in w.
    /// </summary>
    private void AddUVs(ChunkRenderer renderer, UV uv, Block block, float intensity)
    {
        int texIndex = 0;
        float slideSpeed = 0;
        // A null block leaves z, slideSpeed and therefore uvs2.x at 0, so the quad still gets its
        // four entries in both lists.
        if (block != null)
        {
            texIndex = block.texIndex;
            slideSpeed = block.slideSpeed;
        }

        renderer.uvs.Add(new Vector4(uv.x1, uv.y1, texIndex, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x2, uv.y2, texIndex, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x3, uv.y3, texIndex, uv.texIndex));
        renderer.uvs.Add(new Vector4(uv.x4, uv.y4, texIndex, uv.texIndex));

        // Every vertex of the quad gets the same slide speed and intensity, so the shader sees
        // them as constant over the quad.
        renderer.uvs2.Add(new Vector2(slideSpeed, intensity));
        renderer.uvs2.Add(new Vector2(slideSpeed, intensity));
        renderer.uvs2.Add(new Vector2(slideSpeed, intensity));
        renderer.uvs2.Add(new Vector2(slideSpeed, intensity));
    }
    /// <summary>
    /// Uses the shadow mask's texture index for z and 0 for w.
    /// </summary>
    private void AddShadowUVs(ChunkRenderer renderer, UV uv)
    {
        // The index is read from the shadow mask's tC UV, whatever uv is passed in.
        int texIndex = ItemDatabase.Instance.shadowMask.tC.texIndex;

        renderer.uvs.Add(new Vector4(uv.x1, uv.y1, texIndex, 0));
        renderer.uvs.Add(new Vector4(uv.x2, uv.y2, texIndex, 0));
        renderer.uvs.Add(new Vector4(uv.x3, uv.y3, texIndex, 0));
        renderer.uvs.Add(new Vector4(uv.x4, uv.y4, texIndex, 0));
    }
    /// <summary>
    /// Plain variant: the two-argument Vector4 constructor sets z and w to 0, and uvs2 gets zeros,
    /// so the quad has no block texture, slide or intensity.
    /// </summary>
    private void AddUVs(ChunkRenderer renderer, UV uv)
    {
        renderer.uvs.Add(new Vector4(uv.x1, uv.y1));
        renderer.uvs.Add(new Vector4(uv.x2, uv.y2));
        renderer.uvs.Add(new Vector4(uv.x3, uv.y3));
        renderer.uvs.Add(new Vector4(uv.x4, uv.y4));

        renderer.uvs2.Add(new Vector2(0, 0));
        renderer.uvs2.Add(new Vector2(0, 0));
        renderer.uvs2.Add(new Vector2(0, 0));
        renderer.uvs2.Add(new Vector2(0, 0));
    }
    /// <summary>
    /// Adds a single vertex's data instead of a quad, for callers that build vertices one at a
    /// time; it still keeps uvs and uvs2 the same length.
    /// </summary>
    private void AddSingleUV(ChunkRenderer renderer, Vector4 uv, float slideSpeed, float intensity)
    {
        renderer.uvs.Add(uv);
        renderer.uvs2.Add(new Vector2(slideSpeed, intensity));
    }
    /// <summary>
    /// One color per quad corner, matching the four entries the UV helpers add.
    /// </summary>
    private void AddColors(ChunkRenderer renderer, Color32 color)
    {
        renderer.colors.Add(color);
        renderer.colors.Add(color);
        renderer.colors.Add(color);
        renderer.colors.Add(color);
    }
    /// <summary>
    /// Must be called right after the quad's four vertices are appended, because the indices count
    /// back from the current vertex count.
    /// </summary>
    private void AddTriangles(ChunkRenderer renderer)
    {
        // With 8 vertices the quad is 4..7, giving triangles (4, 6, 5) and (6, 7, 5); both share
        // the edge between the second and third vertices.
        renderer.triangles.Add(renderer.vertices.Count - 4);
        renderer.triangles.Add(renderer.vertices.Count - 2);
        renderer.triangles.Add(renderer.vertices.Count - 3);
        renderer.triangles.Add(renderer.vertices.Count - 2);
        renderer.triangles.Add(renderer.vertices.Count - 1);
        renderer.triangles.Add(renderer.vertices.Count - 3);
    }

    /// <summary>
    /// Scans the chunk bottom to top, left to right, merging each horizontal run of solid cells
    /// that share a platform flag and colliderExtra into one normal collider. Diagonal and single
    /// colliders cover one cell each and end the current run first. Run state lives in size,
    /// startX, startY, isPlatform and extra.
    /// </summary>
    public void BuildCollider()
    {
        /* Return all colliders */
        for (int i = 0; i < colliders.Count; i++)
        {
            // Colliders come from a shared pool, so they are returned before rebuilding; otherwise
            // each rebuild would take new ones and leave the old ones enabled.
            ColliderPool.Instance.Return(colliders[i]);
        }
        colliders.Clear();

        /* Generate new colliders */
        int size = 0;
        float extra = 0;
        bool isPlatform = false;
        int startX = 0;
        int startY = 0;

        // Runs never span rows, because the check after the inner loop ends any run at the end of
        // each row.
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                // Empty cells and cells where GetBuilding is true get no collider and end the
                // current run.
                if (blocks[x, y] > 0 && !GetBuilding(x, y))
                {
                    Block block = ItemDatabase.Instance.GetItem<Block>(blocks[x, y]);
                    bool currentBlockPlatform = block.platform;
                    // The bitmask comes from the region so cells on a chunk edge can see
                    // neighbours in other chunks; the checks below only test its bits 1 to 128.
                    byte bitmask = region.GetCollisionBitmask(this, x, y);

                    // Neighbours above and below are read through the region for the same reason;
                    // an ID of 0 or less counts as not a platform.
                    BlockID topBlockID = region.GetBlock(this, x, y + 1);
                    BlockID bottomBlockID = region.GetBlock(this, x, y - 1);
                    bool topBlockPlatform = topBlockID > 0 ? ItemDatabase.Instance.GetItem<Block>((int)topBlockID).platform : false;
                    bool bottomBlockPlatform = bottomBlockID > 0 ? ItemDatabase.Instance.GetItem<Block>((int)bottomBlockID).platform : false;

                    // Platform blocks get only the two top diagonal shapes; otherwise they join a
                    // run and never become single colliders.
                    if (currentBlockPlatform)
                    {
                        /* Top left */
                        if ((bitmask & 4) != 4 && (bitmask & 64) == 64 && ((bitmask & 32) == 32 || (bitmask & 8) == 8))
                        {
                            // The open run is emitted before the diagonal, so colliders keep their
                            // scan order and the diagonal cell is not counted in the run.
                            if (size > 0)
                            {
                                GenNormalCollider(startX, startY, size, isPlatform, extra);
                                size = 0;
                                extra = 0;
                                isPlatform = false;
                            }
                            // A platform above turns the slope into a double diagonal, which
                            // SetDoubleDiagonal builds from this same cell position.
                            if (topBlockPlatform)
                            {
                                GenDoubleDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.NW, currentBlockPlatform, block.colliderExtra);
                            }
                            else
                            {
                                GenDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.NW, currentBlockPlatform, block.colliderExtra);
                            }
                            // The first shape that matches wins; continue skips the later checks
                            // and the run bookkeeping for this cell.
                            continue;
                        }
                        /* Top right */
                        if ((bitmask & 8) != 8 && (bitmask & 128) == 128 && ((bitmask & 16) == 16 || (bitmask & 4) == 4))
                        {
                            if (size > 0)
                            {
                                GenNormalCollider(startX, startY, size, isPlatform, extra);
                                size = 0;
                                extra = 0;
                                isPlatform = false;
                            }
                            if (topBlockPlatform)
                            {
                                GenDoubleDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.NE, currentBlockPlatform, block.colliderExtra);
                            }
                            else
                            {
                                GenDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.NE, currentBlockPlatform, block.colliderExtra);
                            }
                            continue;
                        }

                        // Starting a run records its first cell and its properties; a cell whose
                        // flag or extra differs ends the run and starts a new one at itself.
                        if (size == 0)
                        {
                            isPlatform = currentBlockPlatform;
                            extra = block.colliderExtra;
                            startX = x;
                            startY = y;
                        }
                        else if (isPlatform != currentBlockPlatform || extra != block.colliderExtra)
                        {
                            // For example, cells at x = 2 to 4 with extra 0 and x = 5 with extra
                            // 0.2 give a three-wide collider at x = 2 and a new run starting at x
                            // = 5.
                            GenNormalCollider(startX, startY, size, isPlatform, extra);
                            size = 0;
                            extra = block.colliderExtra;
                            startX = x;
                            startY = y;
                            isPlatform = currentBlockPlatform;
                        }
                        // size counts cells in the run; GenNormalCollider gets it as the width.
                        size++;
                        continue;
                    }

                    /* Top left */
                    if ((bitmask & 4) != 4 && (bitmask & 8) == 8 && (bitmask & 64) == 64 && ((bitmask & 1) != 1 || topBlockPlatform))
                    {
                        // For non-platform blocks each top diagonal also needs bit 1 clear or a
                        // platform above, and each bottom diagonal needs bit 2 clear or a platform
                        // below, so a slope under a solid block is not generated.
                        if (size > 0)
                        {
                            GenNormalCollider(startX, startY, size, isPlatform, extra);
                            size = 0;
                            extra = 0;
                            isPlatform = false;
                        }
                        GenDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.NW, currentBlockPlatform, block.colliderExtra);
                        continue;
                    }
                    /* Top right */
                    if ((bitmask & 8) != 8 && (bitmask & 4) == 4 && (bitmask & 128) == 128 && ((bitmask & 1) != 1 || topBlockPlatform))
                    {
                        if (size > 0)
                        {
                            GenNormalCollider(startX, startY, size, isPlatform, extra);
                            size = 0;
                            extra = 0;
                            isPlatform = false;
                        }
                        GenDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.NE, currentBlockPlatform, block.colliderExtra);
                        continue;
                    }
                    /* Bottom left */
                    if ((bitmask & 4) != 4 && (bitmask & 8) == 8 && (bitmask & 16) == 16 && ((bitmask & 2) != 2 || bottomBlockPlatform))
                    {
                        if (size > 0)
                        {
                            GenNormalCollider(startX, startY, size, isPlatform, extra);
                            size = 0;
                            extra = 0;
                            isPlatform = false;
                        }
                        GenDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.SW, currentBlockPlatform, block.colliderExtra);
                        continue;
                    }
                    /* Bottom right */
                    if ((bitmask & 8) != 8 && (bitmask & 4) == 4 && (bitmask & 32) == 32 && ((bitmask & 2) != 2 || bottomBlockPlatform))
                    {
                        if (size > 0)
                        {
                            GenNormalCollider(startX, startY, size, isPlatform, extra);
                            size = 0;
                            extra = 0;
                            isPlatform = false;
                        }
                        GenDiagonalCollider(x, y, ChunkCollider.DiagonalDirection.SE, currentBlockPlatform, block.colliderExtra);
                        continue;
                    }

                    /* Spawn single block */
                    if ((bitmask & (1 | 4 | 8)) == 0)
                    {
                        // When bits 1, 4 and 8 are all clear and no diagonal matched, the cell
                        // gets its own single collider instead of joining a run.
                        if (size > 0)
                        {
                            GenNormalCollider(startX, startY, size, isPlatform, extra);
                            size = 0;
                            extra = 0;
                            isPlatform = false;
                        }
                        GenSingleCollider(x, y);
                        continue;
                    }

                    // Ordinary solid cell: same run logic as for platforms above.
                    if (size == 0)
                    {
                        isPlatform = currentBlockPlatform;
                        extra = block.colliderExtra;
                        startX = x;
                        startY = y;
                    }
                    else if (isPlatform != currentBlockPlatform || extra != block.colliderExtra)
                    {
                        GenNormalCollider(startX, startY, size, isPlatform, extra);
                        size = 0;
                        extra = block.colliderExtra;
                        startX = x;
                        startY = y;
                        isPlatform = currentBlockPlatform;
                    }
                    size++;
                }
                else
                {
                    // Ending the run here means a gap of even one cell splits the colliders on
                    // either side.
                    if (size > 0)
                    {
                        GenNormalCollider(startX, startY, size, isPlatform, extra);
                        size = 0;
                        extra = 0;
                        isPlatform = false;
                    }
                }
            }

            // Ends the row's last run when it reaches the right edge of the chunk.
            if (size > 0)
            {
                GenNormalCollider(startX, startY, size, isPlatform, extra);
                size = 0;
                extra = 0;
                isPlatform = false;
            }
        }

        // Cleared only after the whole rebuild, so the flag stays set if any call above throws.
        NeedUpdateCollider = false;
    }
    /// <summary>
    /// Single colliders are never platforms, whatever the block's platform flag.
    /// </summary>
    private void GenSingleCollider(int x, int y)
    {
        ChunkCollider chunkCollider = ColliderPool.Instance.GetSingleCollider();
        // Cells are half a world unit wide, so cell (3, 4) is placed at the chunk's position plus
        // (1.5, 2.0).
        chunkCollider.SetSingle(new Vector2(transform.position.x + (x * 0.5f), transform.position.y + (y * 0.5f)));
        chunkCollider.IsPlatform = false;
        chunkCollider.Enable();

        colliders.Add(chunkCollider);
    }
    /// <summary>
    /// Each Gen method takes a collider from the pool, places it, enables it and records it in
    /// colliders so the next BuildCollider can return it.
    /// </summary>
    private void GenNormalCollider(int x, int y, int size, bool isPlatform, float extra)
    {
        ChunkCollider chunkCollider = ColliderPool.Instance.GetCollider();
        // The position is the run's first cell; size and extra go to SetNormal, which shapes the
        // collider.
        chunkCollider.SetNormal(new Vector2(transform.position.x + (x * 0.5f), transform.position.y + (y * 0.5f)), size, extra);
        chunkCollider.IsPlatform = isPlatform;
        chunkCollider.Enable();

        colliders.Add(chunkCollider);
    }
    private void GenDiagonalCollider(int x, int y, ChunkCollider.DiagonalDirection direction, bool isPlatform, float extra)
    {
        ChunkCollider chunkCollider = ColliderPool.Instance.GetCollider();
        chunkCollider.SetDiagonal(new Vector2(transform.position.x + (x * 0.5f), transform.position.y + (y * 0.5f)), direction, extra);
        chunkCollider.IsPlatform = isPlatform;
        chunkCollider.Enable();

        colliders.Add(chunkCollider);
    }
    private void GenDoubleDiagonalCollider(int x, int y, ChunkCollider.DiagonalDirection direction, bool isPlatform, float extra)
    {
        ChunkCollider chunkCollider = ColliderPool.Instance.GetCollider();
        chunkCollider.SetDoubleDiagonal(new Vector2(transform.position.x + (x * 0.5f), transform.position.y + (y * 0.5f)), direction, extra);
        chunkCollider.IsPlatform = isPlatform;
        chunkCollider.Enable();

        colliders.Add(chunkCollider);
    }

    /// <summary>
    /// Returns every renderer to its pool and empties the ambient mesh and its lists, so the next
    /// build starts from nothing.
    /// </summary>
    private void ClearMeshs()
    {
        // The dictionary is emptied under the same lock that guards its iteration, so no other
        // holder of that lock sees returned renderers.
        lock (chunkRenderers)
        {
            foreach (ChunkRenderer renderer in chunkRenderers.Values)
            {
                renderer.ReturnToPool();
            }
            chunkRenderers.Clear();
        }

        // The ambient mesh is cleared as well as its source lists, so it shows nothing until
        // UpdateMeshs runs again.
        ambientMeshFilter.mesh.Clear();
        ambientVertices.Clear();
        ambientTriangles.Clear();
        ambientUvs.Clear();
    }
    /// <summary>
    /// Pushes every renderer's buffered data into its mesh, then loads the ambient lists into the
    /// ambient mesh.
    /// </summary>
    private void UpdateMeshs()
    {
        foreach (KeyValuePair<int, ChunkRenderer> kvp in chunkRenderers)
        {
            kvp.Value.UpdateMesh();
        }

        // Vertices are set before triangles because Unity checks triangle indices against the
        // current vertex count.
        ambientMeshFilter.mesh.SetVertices(ambientVertices);
        ambientMeshFilter.mesh.SetTriangles(ambientTriangles, 0);
        ambientMeshFilter.mesh.SetUVs(0, ambientUvs);
    }

    /// <summary>
    /// Adds mass to an open cell and replaces its liquid type; any block ID above 0 rejects it,
    /// platforms included.
    /// </summary>
    public bool AddLiquid(int x, int y, LiquidID type, ushort quantity)
    {
        if (blocks[x, y] > 0)
            return false;

        liquidType[x, y] = type;
        // The sum is cast to ushort, so a total above 65535 wraps around.
        newLiquidMass[x, y] = (ushort)(newLiquidMass[x, y] + quantity);
        // Both buffers hold the same value afterwards, so UpdateLiquidMass sees no change in this
        // cell, and unlike SetLiquid this method does not mark the chunk.
        liquidMass[x, y] = newLiquidMass[x, y];

        return true;
    }
    /// <summary>
    /// Overwrites a cell's mass instead of adding to it, and marks the chunk's liquid for update.
    /// </summary>
    public bool SetLiquid(int x, int y, LiquidID type, ushort quantity)
    {
        /* A block inside that is not a platform */
        if (blocks[x, y] > 0 && blocks[x, y] < 2801)
            return false;

        // A quantity of 0 also clears the type, so an empty cell never keeps a liquid type.
        liquidType[x, y] = quantity > 0 ? type : 0;
        newLiquidMass[x, y] = quantity;
        liquidMass[x, y] = newLiquidMass[x, y];

        MarkNeedUpdateLiquid();

        return true;
    }
    /// <summary>
    /// One step of the cellular liquid model. Each cell with liquid sends mass down first, then
    /// sideways, then up, and finally drains a little in open air. startY tracks the cell's mass
    /// left during this step.
    /// </summary>
    public void FlowLiquid()
    {
        // The per-frame downward limit scales with gravity and is truncated; a gravity of -10
        // gives 20.
        int maxFlowPerFrame = (int)(Mathf.Abs(Region.Instance.gravity) * 2);
        int liquidInFlow = 0;
        int startY;

        // Cells are visited bottom row first, left to right, so lower cells move their mass before
        // the cells above them.
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                /* Hack to fill ocean blocks with sea water. */
                if(region.biomeDefault == BiomeID.Beach && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
                {
                    // On a region with a beach default biome, cells at or below surface level with
                    // no front or back block are kept at a mass of at least 90 of water.
                    Vector2i position = Region.Instance.GetPlanetPosition(this, x, y);
                    Region.Instance.GetBiome(this, x, y);
                    if (position.y <= Region.Instance.surfaceLevel && blocks[x, y] == 0 && backBlocks[x, y] == 0)
                    {
                        if (liquidMass[x, y] < 90)
                        {
                            liquidMass[x, y] = 90;
                            newLiquidMass[x, y] = 90;
                            liquidType[x, y] = LiquidID.Water;
                        }
                    }
                }

                // Cells with no liquid type are skipped even if they hold mass.
                if (liquidType[x,y] > 0){
                    liquidInFlow = 0;
                    // Reads the committed mass; flows during this step do not change liquidMass
                    // here.
                    startY = liquidMass[x, y];
                    bool stable = false;

                    /* Flow down */
                    BlockID blockDown = region.GetBlock(this, x, y - 1);
                    // Liquid passes through empty cells and platform blocks only.
                    if (blockDown == 0 || (blockDown != BlockID.None && ItemDatabase.Instance.GetItem<Block>((int)blockDown).platform))
                    {
                        // The target is the split GetStableLiquidState gives the upper cell. For
                        // example, 80 here and 50 below make 130, the upper cell keeps 30, so 50
                        // wants to flow; a limit of 20 lets 20 go down and leaves 60.
                        liquidInFlow = startY - GetStableLiquidState(startY + region.GetLiquid(this, x, y - 1).mass, StableLiquid.Up);
                        // The clamp also keeps the flow from going negative when the cell below is
                        // already over its share.
                        liquidInFlow = Mathf.Clamp(liquidInFlow, 0, Mathf.Min(maxFlowPerFrame, startY));

                        // A downward flow sets stable, which later stops this cell from also
                        // pushing mass upward in the same step.
                        if (liquidInFlow >= 1)
                        {
                            startY -= liquidInFlow;
                            region.FlowLiquidMass(this, x, y - 1, x, y, (ushort)liquidInFlow);
                            stable = true;
                        }
                    }

                    // A cell that gave everything downward does no sideways or upward flow.
                    if (startY <= 0)
                        continue;

                    /* Not a stable bottom, try to flow left right*/
                    if (liquidInFlow <= 50 || startY >= 30.000001f)
                    {
                        // Sideways and upward flows are limited by the liquid's flowSpeed from
                        // LiquidDatabase, not by gravity.
                        int maxFlowSpeed = liquidType[x, y] == 0 ? 0 : LiquidDatabase.Instance.liquids[liquidType[x, y]].flowSpeed;
                        /* Flow left */
                        int massDiffLeft = startY - region.GetLiquid(this, x - 1, y).mass;
                        // Both differences use the mass before either sideways flow, so the right
                        // flow is sized from the original level even after mass goes left.
                        int massDiffRight = startY - region.GetLiquid(this, x + 1, y).mass;

                        BlockID blockLeft = region.GetBlock(this, x - 1, y);
                        bool canFlowLeft = (blockLeft == 0 || (blockLeft != BlockID.None && ItemDatabase.Instance.GetItem<Block>((int)blockLeft).platform)) && massDiffLeft > 0;
                        BlockID blockRight = region.GetBlock(this, x + 1, y);
                        bool canFlowRight = (blockRight == 0 || (blockRight != BlockID.None && ItemDatabase.Instance.GetItem<Block>((int)blockRight).platform)) && massDiffRight > 0;

                        if (canFlowLeft)
                        {
                            // With both sides open each gets a third of its difference, otherwise
                            // half. For example, 60 here, 30 left and 0 right give 10 left and 20
                            // right, before the flowSpeed clamp.
                            liquidInFlow = massDiffLeft / (canFlowRight ? 3 : 2);
                            if (liquidInFlow >= 1)
                            {
                                liquidInFlow = (ushort)Mathf.Clamp(liquidInFlow, 0, Mathf.Min(maxFlowSpeed, startY));
                                startY -= liquidInFlow;
                                region.FlowLiquidMass(this, x - 1, y, x, y, (ushort)liquidInFlow);
                            }
                        }

                        if (startY <= 0)
                            continue;

                        if (canFlowRight)
                        {
                            liquidInFlow = massDiffRight / (canFlowLeft ? 3 : 2);
                            if (liquidInFlow >= 1)
                            {
                                liquidInFlow = (ushort)Mathf.Clamp(liquidInFlow, 0, Mathf.Min(maxFlowSpeed, startY));
                                startY -= liquidInFlow;
                                region.FlowLiquidMass(this, x + 1, y, x, y, (ushort)liquidInFlow);
                            }
                        }
                        if (startY <= 0)
                            continue;

                        /* Flow up */
                        BlockID blockUp = region.GetBlock(this, x, y + 1);
                        // Only when nothing flowed down this step: the Down split keeps the lower
                        // cell's share, so 150 with an empty cell above keeps 100 and sends 50 up.
                        if (!stable && (blockUp == 0 || (blockUp != BlockID.None && ItemDatabase.Instance.GetItem<Block>((int)blockUp).platform)))
                        {
                            liquidInFlow = startY - GetStableLiquidState(startY + region.GetLiquid(this, x, y + 1).mass, StableLiquid.Down);
                            liquidInFlow = (ushort)Mathf.Clamp(liquidInFlow, 0, Mathf.Min(maxFlowSpeed, startY));
                            if (liquidInFlow >= 1)
                            {
                                startY -= liquidInFlow;
                                region.FlowLiquidMass(this, x, y + 1, x, y, (ushort)liquidInFlow);
                            }
                        }
                        if (startY <= 0)
                            continue;

                        /* Slowly drain outside */
                        if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu)
                        {
                            // In the menu scene a cell drains if it sits higher than 10 below the
                            // map origin; elsewhere it drains above the region's surface level.
                            // Either way it needs no back block.
                            if (((Region.Instance.GetPlanetPosition(this, x, y) - Region.Instance.map.origin).y > -10) && backBlocks[x, y] == 0)
                            {
                                liquidInFlow = (ushort)Mathf.Clamp(5, 0, Mathf.Min(maxFlowSpeed, startY));
                                // The drain subtracts at most 5, capped by flowSpeed and the mass
                                // left, straight from newLiquidMass instead of through the region.
                                newLiquidMass[x, y] -= (ushort)liquidInFlow;
                            } 
                        }
                        else
                        {
                            if (Region.Instance.GetPlanetPosition(this, x, y).y > Region.Instance.surfaceLevel && backBlocks[x, y] == 0)
                            {
                                liquidInFlow = (ushort)Mathf.Clamp(5, 0, Mathf.Min(maxFlowSpeed, startY));
                                newLiquidMass[x, y] -= (ushort)liquidInFlow;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Chooses which side of the stable split GetStableLiquidState returns.
    /// </summary>
    private enum StableLiquid
    {
        Up,
        Down,
    }
    /// <summary>
    /// This returns how much mass the upper cell (Up) or the lower cell (Down) keeps in a stable
    /// split of totalMass. At 190 or below, the upper cell keeps totalMass - 100 and the lower cell
    /// keeps 100, for example 150 gives 50 and 100. Above 190, 250 gives Up 120 and Down 130, and
    /// 251 gives Up 121 and Down 130.
    /// </summary>
    private int GetStableLiquidState(int totalMass, StableLiquid stableLiquid)
    {
        // Up to 190 the lower cell holds exactly 100. Above that each cell holds about half, with
        // the upper one 10 less. At 191 this gives Up 91 and Down 100, which meets the lower range
        // at 190 (Up 90, Down 100).
        if (totalMass <= 2 * 100 - 10) 
        {
            if (stableLiquid == StableLiquid.Up)
            {
                return totalMass - 100;
            }
            else
            {
                return 100;
            }
        }
        if (stableLiquid == StableLiquid.Up)
        {

            // For odd totals the extra unit goes to the upper cell, so Up plus Down always equals
            // totalMass.
            if (totalMass % 2 == 0)
            {
                return (totalMass / 2) - 5;
            }
            else
            {
                return (totalMass / 2) - 5 + 1;
            }
        }
        return (totalMass / 2) + 5;
    }
    /// <summary>
    /// Commits the step: copies newLiquidMass into liquidMass and marks this chunk and nearby
    /// chunks for liquid update and saving where a change matters. It is meant to run after
    /// FlowLiquid has filled newLiquidMass.
    /// </summary>
    public void UpdateLiquidMass()
    {
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                /* Cleaning shit */
                if (newLiquidMass[x, y] == 1 && region.GetLiquid(this, x, y - 1).id != liquidType[x, y])
                {
                    // A cell left with 1 unit and a different liquid below is emptied, so a single
                    // unit does not linger as its own liquid.
                    newLiquidMass[x, y] = 0;
                    liquidType[x, y] = LiquidID.None;
                }
                // Only changes where the old or new mass is below 100 mark anything; a change such
                // as 150 to 140 is still committed but flags nothing.
                if (liquidMass[x, y] != newLiquidMass[x, y])
                {
                    /* Mark only if there is any change worth saving */
                    if (liquidMass[x, y] < 100 || newLiquidMass[x, y] < 100)
                    {
                        MarkNeedUpdateLiquid();
                        MarkToSave();
                        // Cells within two columns of an edge also mark the chunk next to that
                        // edge, since its flow reads these cells. Because of else if, a corner
                        // cell marks one side and one vertical neighbour, never a diagonal chunk.
                        if (x <= 1)
                        {
                            Chunk leftChunk = region.GetChunk(chunkId.x - 1, chunkId.y);
                            if (leftChunk && leftChunk.Loaded){
                                leftChunk.MarkNeedUpdateLiquid();
                                leftChunk.MarkToSave();
                            }
                        }
                        else if (x >= chunkSize - 2)
                        {
                            Chunk rightChunk = region.GetChunk(chunkId.x + 1, chunkId.y);
                            if (rightChunk && rightChunk.Loaded){
                                rightChunk.MarkNeedUpdateLiquid();
                                rightChunk.MarkToSave();
                            }
                        }
                        // Same rule for the two bottom and two top rows.
                        if (y <= 1)
                        {
                            Chunk bottomChunk = region.GetChunk(chunkId.x, chunkId.y - 1);
                            if (bottomChunk && bottomChunk.Loaded){
                                bottomChunk.MarkNeedUpdateLiquid();
                                bottomChunk.MarkToSave();
                            }
                        }
                        else if (y >= chunkSize - 2)
                        {
                            Chunk topChunk = region.GetChunk(chunkId.x, chunkId.y + 1);
                            if (topChunk && topChunk.Loaded){
                                topChunk.MarkNeedUpdateLiquid();
                                topChunk.MarkToSave();
                            }
                        }
                    }
                }

                // Committed after the check above, so the comparison still sees the mass from
                // before the step.
                liquidMass[x, y] = newLiquidMass[x, y];

                // A cell emptied by flow or drain loses its type, so FlowLiquid skips it next
                // step.
                if (liquidMass[x, y] == 0)
                {
                    liquidType[x, y] = LiquidID.None;
                }
            }
        }
    }
}
