/*
 * Removes blocks from a chunk, spreads grass coverage, plays hit particles and sounds, flags
 * neighbouring chunks for redraw, and rebuilds the chunk mesh. RemoveBlock reads the per-cell
 * arrays (blocks, backBlocks, ores, coverages, registeredBlocks) to spawn a pickup and effects,
 * clears the cell, then raises dirty flags on this chunk and, through MarkChangedChunk, on
 * adjacent chunks. BuildMesh later reads those same arrays plus mapLight to redraw both planes and
 * the ambient shadow strips, and clears the two update flags it serves. Effects must run before
 * the cell is cleared, because they look up the item still stored there.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using Newtonsoft.Json;

public partial class Chunk : MonoBehaviour
{
    /// <summary>
    /// Returns true when something was removed and false when the chosen plane is empty at (x, y);
    /// isBack picks the plane, and the two optional flags suppress the pickup and the particle
    /// effect.
    /// </summary>
    public bool RemoveBlock(int x, int y, bool isBack = false, bool generatePickup = true, bool playParticle = true)
    {
        if (isBack) // Background block
        {
            if (backBlocks[x, y] != 0)
            {
                if (generatePickup)
                {
                    // The pickup is placed at the centre of the cell, offset from cachedPos by x
                    // and y whole cells plus half a cell.
                    Pickup pickupInstance = Instantiate(pickupBlock, new Vector3(cachedPos.x + x * blockSize + blockSize / 2, cachedPos.y + y * blockSize + blockSize / 2, 0f), Quaternion.identity);
                    pickupInstance.Item = ItemFactory.CreateFromID((int)backBlocks[x, y]);
                }

                if (playParticle)
                {
                    // Runs before backBlocks is zeroed, since the effect lookup reads the block id
                    // from that cell; playSound is passed as false, so only the particle plays.
                    SpawnBlockOrItemParticleAndSound(x, y, true, false, true);
                }

                // Clearing the id, then flagging this chunk and any neighbour within two cells of
                // the edge, makes the next BuildMesh of each redraw without it.
                backBlocks[x, y] = 0;
                MarkNeedUpdateBackBlocks();
                MarkChangedChunk(x, y, VisualPlane.Background);

                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
                {
                    region.RemoveItemIfNeeded(this, x, y, isBack);
                }

                // Every successful removal in either plane ends by flagging the chunk for saving.
                MarkToSave();

                return true;
            }
        }
        else
        {
            // Foreground block
            BlockItemMarked block = registeredBlocks[x, y];

            // In the Region scene, a cell claimed by a registered world item is removed as that
            // item and reports success, even if blocks holds nothing there; the block arrays are
            // left unchanged.
            if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && block.type != MarkedType.None)
            {
                RemoveItem(block.worldItem, true, true, true);
                return true;
            }

            if (blocks[x, y] != 0)
            {
                if (generatePickup)
                {
                    Pickup pickupInstance = Instantiate(pickupBlock, new Vector3(cachedPos.x + x * blockSize + blockSize / 2, cachedPos.y + y * blockSize + blockSize / 2, 0f), Quaternion.identity);
                    // A cell holding an ore drops the ore item in place of its host block, so
                    // mining stone with ore inside yields only the ore.
                    if(ores[x, y] != 0)
                    {
                        pickupInstance.Item = ItemFactory.CreateFromID((int)ores[x, y]);
                    }
                    else
                    {
                        pickupInstance.Item = ItemFactory.CreateFromID((int)blocks[x, y]);
                    }
                   
                }

                if (playParticle)
                {
                    // ignoreOre is true here, so the effect comes from a world item if one is
                    // registered, otherwise from the block itself and not from its ore; sound is
                    // off.
                    SpawnBlockOrItemParticleAndSound(x, y, false, false, true);
                }

                // Coverage and ore belong to the foreground cell, so both are cleared with the
                // block; leaving them would keep grass or ore on an empty cell.
                blocks[x, y] = 0;
                coverages[x, y] = 0;
                ores[x, y] = 0;
                MarkNeedUpdateBlocks();
                // The liquid flag is raised as well, since an emptied foreground cell changes the
                // liquid data for this chunk.
                MarkNeedUpdateLiquid();
                MarkChangedChunk(x, y, VisualPlane.Middleground);

                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
                {
                    region.RemoveItemIfNeeded(this, x, y, isBack);
                }

                MarkToSave();

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Plays the place sound of the given block id at the cell centre, computed from
    /// transform.position with 0.5 world units per cell; for example x = 3 gives an offset of 3 *
    /// 0.5 + 0.25 = 1.75.
    /// </summary>
    public void SetBlockSound(int x, int y, BlockID id)
    {
        AudioManager.Instance.SpawnAndPlay(ItemDatabase.Instance.GetItem<Block>((int)id).putSound, new Vector3(transform.position.x + x * 0.5f + 0.25f, transform.position.y + y * 0.5f + 0.25f, 0f), false);
    }

    /// <summary>
    /// Spreads coverage from at most one covered cell to one neighbour per call and returns true as
    /// soon as it does; returns false if the chunk is not loaded or nothing could spread.
    /// </summary>
    public bool SpreadGrass()
    {
        if (!Loaded)
            return false;

        for (int x = 0; x < chunkSize; x++)
        {
            for (int y = 0; y < chunkSize; y++)
            {
                // Only cells whose coverage equals one of these four ids act as sources; the
                // source's own id is copied unchanged to the target.
                if (coverages[x, y] == 4001 || coverages[x, y] == 4006 || coverages[x, y] == 4007 || coverages[x, y] == 4005)
                {
                    ushort coverage = coverages[x, y];
                    // A target must be uncovered Dirt, and the cell directly above it must be
                    // empty or hold a building. Neighbours are tried in order: right, left,
                    // upper-left, upper-right, lower-left, lower-right, with y + 1 as up.
                    // Coordinates just outside 0..chunkSize-1 are passed to region together with
                    // this chunk.
                    if (region.GetCoverage(this, x + 1, y) == 0 && region.GetBlock(this, x + 1, y) == BlockID.Dirt)
                    {
                        if (region.GetBlock(this, x + 1, y + 1) == BlockID.None || region.GetBuilding(this, x + 1, y + 1))
                        {
                            region.SetCoverage(this, x + 1, y, coverage);
                            MarkNeedUpdateBlocks();

                            // Returning here limits growth to one cell per scan, so repeated calls
                            // grow coverage gradually; the scan always starts again from (0, 0).
                            return true;
                        }
                    }
                    if (region.GetCoverage(this, x - 1, y) == 0 && region.GetBlock(this, x - 1, y) == BlockID.Dirt)
                    {
                        if (region.GetBlock(this, x - 1, y + 1) == BlockID.None || region.GetBuilding(this, x - 1, y + 1))
                        {
                            region.SetCoverage(this, x - 1, y, coverage);
                            MarkNeedUpdateBlocks();

                            return true;
                        }
                    }
                    if (region.GetCoverage(this, x - 1, y + 1) == 0 && region.GetBlock(this, x - 1, y + 1) == BlockID.Dirt)
                    {
                        if (region.GetBlock(this, x - 1, y + 2) == BlockID.None || region.GetBuilding(this, x - 1, y + 2))
                        {
                            region.SetCoverage(this, x - 1, y + 1, coverage);
                            MarkNeedUpdateBlocks();

                            return true;
                        }
                    }
                    if (region.GetCoverage(this, x + 1, y + 1) == 0 && region.GetBlock(this, x + 1, y + 1) == BlockID.Dirt)
                    {
                        if (region.GetBlock(this, x + 1, y + 2) == BlockID.None || region.GetBuilding(this, x + 1, y + 2))
                        {
                            region.SetCoverage(this, x + 1, y + 1, coverage);
                            MarkNeedUpdateBlocks();

                            return true;
                        }
                    }
                    // For the two lower diagonals the cell that must be open is at row y, the same
                    // row as the source.
                    if (region.GetCoverage(this, x - 1, y - 1) == 0 && region.GetBlock(this, x - 1, y - 1) == BlockID.Dirt)
                    {
                        if (region.GetBlock(this, x - 1, y) == BlockID.None || region.GetBuilding(this, x - 1, y))
                        {
                            region.SetCoverage(this, x - 1, y - 1, coverage);
                            MarkNeedUpdateBlocks();

                            return true;
                        }
                    }
                    if (region.GetCoverage(this, x + 1, y - 1) == 0 && region.GetBlock(this, x + 1, y - 1) == BlockID.Dirt)
                    {
                        if (region.GetBlock(this, x + 1, y) == BlockID.None || region.GetBuilding(this, x + 1, y))
                        {
                            region.SetCoverage(this, x + 1, y - 1, coverage);
                            MarkNeedUpdateBlocks();
                                
                            return true;
                        }
                    }
                }
            }
        }

        // Reached when the chunk has no source cell with an eligible neighbour.
        return false;
    }

    #region Particle and SFX function
    /// <summary>
    /// Plays the given sound at the cell centre using the same 0.5-unit cell spacing; a null sound
    /// is ignored.
    /// </summary>
    public void SpawnSoundAtBlockPosition(int x, int y, SFX sound)
    {
        if (sound != null)
        {
            AudioManager.Instance.SpawnAndPlay(sound, new Vector3(transform.position.x + x * 0.5f + 0.25f, transform.position.y + y * 0.5f + 0.25f, 0f), false);
        }
    }

    /// <summary>
    /// Chooses one particle and one sound for the cell and plays them at its centre. In the
    /// foreground, the order is registered world item, then ore (unless ignoreOre), then block; in
    /// the background only backBlocks is consulted. An empty cell spawns nothing.
    /// </summary>
    public void SpawnBlockOrItemParticleAndSound(int x, int y, bool isBack, bool playSound = true, bool ignoreOre = false)
    {
        Particle particleToSpawn = null;
        SFX soundToSpawn = null;

        if (isBack)
        {
            if (backBlocks[x, y] > 0)
            {
                particleToSpawn = ItemDatabase.Instance.GetItem<Block>(backBlocks[x, y]).hitParticles;
                soundToSpawn = ItemDatabase.Instance.GetItem<Block>(backBlocks[x, y]).hitSound;
            }
        }
        else
        {
            // A world item with no hit sound of its own falls back to the generic item hit sound
            // from the audio settings; its particle has no fallback.
            if (registeredBlocks[x, y].worldItem)
            {
                particleToSpawn = registeredBlocks[x, y].worldItem.misc.hitParticles;
                soundToSpawn = registeredBlocks[x, y].worldItem.misc.hitSound;
                if (!soundToSpawn)
                {
                    soundToSpawn = AudioManager.Instance.audioSettings.genericItemHit;
                }
            }
            else if(!ignoreOre && ores[x, y] != 0)
            {
                // Example: a stone cell with an ore and ignoreOre false uses the ore's particle
                // and sound, not the stone's.
                particleToSpawn = ItemDatabase.Instance.GetItem<Ore>(ores[x, y]).hitParticles;
                soundToSpawn = ItemDatabase.Instance.GetItem<Ore>(ores[x, y]).hitSound;
            }
            else if (blocks[x, y] > 0)
            {
                particleToSpawn = ItemDatabase.Instance.GetItem<Block>(blocks[x, y]).hitParticles;
                soundToSpawn = ItemDatabase.Instance.GetItem<Block>(blocks[x, y]).hitSound;
            }
        }

        // Each null check lets a definition with a missing particle or sound still play the other
        // one.
        if (particleToSpawn != null)
        {
            Particle particle = ParticleManager.Instance.Spawn(particleToSpawn, new Vector3(transform.position.x + x * 0.5f + 0.25f, transform.position.y + y * 0.5f + 0.25f, 0f));
            particle.Play();
        }


        // playSound only gates the sound; the particle above plays regardless.
        if (playSound && soundToSpawn != null)
            AudioManager.Instance.SpawnAndPlay(soundToSpawn, new Vector3(transform.position.x + x * 0.5f + 0.25f, transform.position.y + y * 0.5f + 0.25f, 0f), false);
    }
    #endregion
    #region Mark neighbor chunk function
    /// <summary>
    /// A change in the two outermost rows or columns of an edge flags the neighbour across that
    /// edge, and a cell in a two-by-two corner also flags the diagonal neighbour. Example: x = 1, y
    /// = chunkSize - 1 flags the left, upper and upper-left chunks. The Foreground plane flags
    /// nothing.
    /// </summary>
    public void MarkChangedChunk(int x, int y, VisualPlane plane)
    {
        //from left chunk
        if (x == 0 || x == 1)
        {
            // Neighbours that are not loaded are skipped, and region.GetChunk is assumed to return
            // a null or destroyed reference for them, which the truth test rejects.
            Chunk chunk = region.GetChunk(chunkId.x - 1, chunkId.y);
            if (chunk)
            {
                switch (plane)
                {
                    case VisualPlane.Background:
                        chunk.MarkNeedUpdateBackBlocks();
                        break;
                    case VisualPlane.Middleground:
                        chunk.MarkNeedUpdateBlocks();
                        break;
                    case VisualPlane.Foreground:
                        break;
                }
            }
        }

        //from right chunk
        if (x == chunkSize - 1 || x == chunkSize - 2)
        {
            Chunk chunk = region.GetChunk(chunkId.x + 1, chunkId.y);
            if (chunk)
            {
                switch (plane)
                {
                    case VisualPlane.Background:
                        chunk.MarkNeedUpdateBackBlocks();
                        break;
                    case VisualPlane.Middleground:
                        chunk.MarkNeedUpdateBlocks();
                        break;
                    case VisualPlane.Foreground:
                        break;
                }
            }
        }

        //from upper chunk
        if (y == chunkSize - 1 || y == chunkSize - 2)
        {
            Chunk chunk = region.GetChunk(chunkId.x, chunkId.y + 1);
            if (chunk)
            {
                switch (plane)
                {
                    case VisualPlane.Background:
                        chunk.MarkNeedUpdateBackBlocks();
                        break;
                    case VisualPlane.Middleground:
                        chunk.MarkNeedUpdateBlocks();
                        break;
                    case VisualPlane.Foreground:
                        break;
                }
            }
        }

        //from lower chunk
        if (y == 0 || y == 1)
        {
            Chunk chunk = region.GetChunk(chunkId.x, chunkId.y - 1);
            if (chunk)
            {
                switch (plane)
                {
                    case VisualPlane.Background:
                        chunk.MarkNeedUpdateBackBlocks();
                        break;
                    case VisualPlane.Middleground:
                        chunk.MarkNeedUpdateBlocks();
                        break;
                    case VisualPlane.Foreground:
                        break;
                }
            }
        }

        //from uper-left chunk
        if (x == 0 || x == 1)
        {
            // Diagonal neighbours are flagged only when both the x and y conditions hold, in
            // addition to the two edge neighbours flagged above.
            if (y == chunkSize - 1 || y == chunkSize - 2)
            {
                Chunk chunk = region.GetChunk(chunkId.x - 1, chunkId.y + 1);
                if (chunk)
                {
                    switch (plane)
                    {
                        case VisualPlane.Background:
                            chunk.MarkNeedUpdateBackBlocks();
                            break;
                        case VisualPlane.Middleground:
                            chunk.MarkNeedUpdateBlocks();
                            break;
                        case VisualPlane.Foreground:
                            break;
                    }
                }
            }
        }

        //from upper-right chunk
        if (x == chunkSize - 1 || x == chunkSize - 2)
        {
            if (y == chunkSize - 1 || y == chunkSize - 2)
            {
                Chunk chunk = region.GetChunk(chunkId.x + 1, chunkId.y + 1);
                if (chunk)
                {
                    switch (plane)
                    {
                        case VisualPlane.Background:
                            chunk.MarkNeedUpdateBackBlocks();
                            break;
                        case VisualPlane.Middleground:
                            chunk.MarkNeedUpdateBlocks();
                            break;
                        case VisualPlane.Foreground:
                            break;
                    }
                }
            }
        }

        //from lower-left chunk
        if (x == 0 || x == 1)
        {
            if (y == 0 || y == 1)
            {
                Chunk chunk = region.GetChunk(chunkId.x - 1, chunkId.y - 1);
                if (chunk)
                {
                    switch (plane)
                    {
                        case VisualPlane.Background:
                            chunk.MarkNeedUpdateBackBlocks();
                            break;
                        case VisualPlane.Middleground:
                            chunk.MarkNeedUpdateBlocks();
                            break;
                        case VisualPlane.Foreground:
                            break;
                    }
                }
            }
        }

        //from lower-right chunk
        if (x == chunkSize - 1 || x == chunkSize - 2)
        {
            if (y == 0 || y == 1)
            {
                Chunk chunk = region.GetChunk(chunkId.x + 1, chunkId.y - 1);
                if (chunk)
                {
                    switch (plane)
                    {
                        case VisualPlane.Background:
                            chunk.MarkNeedUpdateBackBlocks();
                            break;
                        case VisualPlane.Middleground:
                            chunk.MarkNeedUpdateBlocks();
                            break;
                        case VisualPlane.Foreground:
                            break;
                    }
                }
            }
        }
    }
    #endregion

    #region Build Mesh
    /// <summary>
    /// Rebuilds all geometry for the chunk from scratch: clears the meshes, walks every cell column
    /// by column from the bottom, renders the foreground and background where needed, collects
    /// ambient shadow strips, then uploads and clears both update flags.
    /// </summary>
    public void BuildMesh()
    {
        ClearMeshs();

        // Tracks whether a shadow strip is open in the current column. Each column leaves it
        // false, because its last cell either closes the strip at the chunk edge or falls through
        // to the closing branch below.
        bool lastAdded = false;

        var mapType = region.MapType;
        for (int x = 0; x < chunkSize; x++)
        {
            for (int y = 0; y < chunkSize; y++)
            {
                BlockID currentBlock = BlockID.None;
                Block def = ItemDatabase.Instance.GetItem<Block>(blocks[x, y]);
                bool canPlatform = false;

                // Foreground is rendered for solid cells, lit cells even when empty, and, in the
                // map editor, cells with editor options set.
                if (blocks[x, y] > 0 || mapLight[x, y] > 0 || (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor && options[x, y] > 0))
                {
                    RenderBlock(x, y, false);
                    if (blocks[x, y] > 0)
                    {
                        currentBlock = (BlockID)blocks[x, y];
                        canPlatform = def.platform;
                    }
                }

                // currentBlock ends up as the foreground id, or the background id when there is no
                // foreground, or None; the shadow test below uses it.
                if (backBlocks[x, y] > 0)
                {

                    // The background is skipped only when an opaque foreground block is surrounded
                    // on all four sides by the same block id, so it could never show. The map
                    // editor always draws it.
                    if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor || blocks[x, y] == 0 || def.transparent ||
                        region.GetBlock(this, x, y + 1) != (BlockID)blocks[x, y] ||
                        region.GetBlock(this, x, y - 1) != (BlockID)blocks[x, y] ||
                        region.GetBlock(this, x - 1, y) != (BlockID)blocks[x, y] ||
                        region.GetBlock(this, x + 1, y) != (BlockID)blocks[x, y])
                    {
                        RenderBlock(x, y, true);
                        if (currentBlock == BlockID.None)
                        {
                            currentBlock = (BlockID)backBlocks[x, y];
                        }
                        
                        // canPlatform stays true only if both the foreground and the rendered
                        // background are platforms.
                        if (canPlatform)
                            canPlatform = ItemDatabase.Instance.GetItem<Block>(backBlocks[x, y]).platform;
                    }
                }

                //Ambient shadow block
                if (mapLight[x, y] == 0)
                {
                    // Shadow is added only in unlit cells, and only below the surface: the world
                    // row ChunkId.y * 32 + y is checked against region.surfaceLevel, or the map
                    // type is Internal, where shadow applies everywhere.
                    if (ChunkId.y * 32 + y > region.surfaceLevel || region.MapType == Map.MapType.Internal)
                    {
                        // Empty, platform and air cells receive shadow; solid cells end an open
                        // strip.
                        if (currentBlock <= BlockID.None || canPlatform || currentBlock == BlockID.AirBlock)
                        {
                            // Opening a strip adds the two corners on the cell's lower edge;
                            // consecutive qualifying cells in the column then add nothing until
                            // the strip closes.
                            if (!lastAdded)
                            {
                                lastAdded = true;
                                ambientVertices.Add(new Vector3(x * blockSize, y * blockSize, 0f)); //Top left
                                ambientVertices.Add(new Vector3(x * blockSize + blockSize, y * blockSize, 0f)); //Top right
                            }

                            // A strip reaching the last row is closed on that cell's far edge, so
                            // no strip continues into the next column.
                            if (y != chunkSize - 1)
                                continue;

                            lastAdded = false;
                            ambientVertices.Add(new Vector3(x * blockSize, y * blockSize + blockSize, 0f)); //Bottom left
                            ambientVertices.Add(new Vector3(x * blockSize + blockSize, y * blockSize + blockSize, 0f)); //Bottom right

                            // Indices count back from the end: with the four corners added as
                            // start-left, start-right, end-left, end-right, the two triangles are
                            // (0, 2, 1) and (2, 3, 1).
                            ambientTriangles.Add(ambientVertices.Count - 4);
                            ambientTriangles.Add(ambientVertices.Count - 2);
                            ambientTriangles.Add(ambientVertices.Count - 3);

                            ambientTriangles.Add(ambientVertices.Count - 2);
                            ambientTriangles.Add(ambientVertices.Count - 1);
                            ambientTriangles.Add(ambientVertices.Count - 3);

                            // UVs span 0..1 over the whole strip, so one texture is stretched over
                            // all the cells it covers.
                            ambientUvs.Add(new Vector2(0, 0));
                            ambientUvs.Add(new Vector2(1, 0));
                            ambientUvs.Add(new Vector2(0, 1));
                            ambientUvs.Add(new Vector2(1, 1));

                            continue;
                        }
                    }
                }

                // The first non-qualifying cell after a run closes the strip on its own lower
                // edge. Example: cells y = 5..8 qualify and y = 9 does not, giving one quad from 5
                // * blockSize to 9 * blockSize.
                if (lastAdded)
                {
                    lastAdded = false;

                    ambientVertices.Add(new Vector3(x * blockSize, y * blockSize, 0f)); //Top left
                    ambientVertices.Add(new Vector3(x * blockSize + blockSize, y * blockSize, 0f)); //Top right

                    ambientTriangles.Add(ambientVertices.Count - 4);
                    ambientTriangles.Add(ambientVertices.Count - 2);
                    ambientTriangles.Add(ambientVertices.Count - 3);

                    ambientTriangles.Add(ambientVertices.Count - 2);
                    ambientTriangles.Add(ambientVertices.Count - 1);
                    ambientTriangles.Add(ambientVertices.Count - 3);

                    ambientUvs.Add(new Vector2(0, 0));
                    ambientUvs.Add(new Vector2(1, 0));
                    ambientUvs.Add(new Vector2(0, 1));
                    ambientUvs.Add(new Vector2(1, 1));
                }
            }
        }

        // Uploads the vertex, triangle and UV lists collected since ClearMeshs to the meshes.
        UpdateMeshs();

        // Clearing both flags records that the mesh now matches the arrays; a flag raised before
        // this point is cleared as well.
        NeedUpdateBlocks = false;
        NeedUpdateBackBlocks = false;
    }
    #endregion
}
