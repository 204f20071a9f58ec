/*
 * Holds a chunk's block-grid state and the world items placed on top of it. Save writes every
 * layer in one fixed order, and Show reveals the chunk only once all eight neighbouring chunks are
 * loaded. Items are placed through the SetItem overloads and taken away through RemoveItem. Both
 * register the item's footprint cells in the region and keep a per-cell list of items that pin
 * cells as indestructible. Both also flag this chunk, and any touched neighbour chunk, for a
 * block-mesh rebuild. DamageBlock adds up damage per cell and removes the block once the damage
 * reaches the block's resistance. CanPlaceBlock and SetBlock check the neighbouring cells before a
 * block is written and then queue the mesh, change and save updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public partial class Chunk : MonoBehaviour
{
  /// <summary>
  /// Writes the chunk in a fixed order: a format number, then eight layers, then the
  /// items-and-entities blob, the light colours, and the place, music and ambient names with the
  /// audio snapshot. A reader has to consume the fields in exactly this order and with the same
  /// types, or every field after the first mismatch is read at the wrong offset.
  /// </summary>
  public void Save(BinaryWriter writer)
  {
    // Format number written ahead of the data, so a reader can tell which layout follows.
    writer.Write((int)6);

    // Each layer is written row by row, with y in the outer loop and x in the inner loop, so it
    // takes chunkSize * chunkSize values; a 32-wide chunk writes 1024 entries per layer.
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(blocks[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(backBlocks[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(coverages[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(ores[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(liquidMass[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        // The liquid type is narrowed to a single byte, so only values that fit in a byte come
        // back unchanged on load.
        writer.Write((byte)liquidType[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(options[x, y]);
      }
    }
    for (int y = 0; y < chunkSize; y++)
    {
      for (int x = 0; x < chunkSize; x++)
      {
        writer.Write(mapLight[x, y]);
      }
    }

    // Items
    byte[] itemsAndEntities = GetItemsAndEntities();
    // The blob is written with its length in front so a reader knows how many bytes to take. A
    // null blob is written as length 0 with no bytes after it, which looks the same as an empty
    // blob.
    if (itemsAndEntities != null)
    {
      writer.Write(itemsAndEntities.Length);
      writer.Write(itemsAndEntities);
    }
    else
    {
      writer.Write(0);
    }

    writer.Write(lightColor1.r);
    writer.Write(lightColor1.g);
    writer.Write(lightColor1.b);

    writer.Write(lightColor2.r);
    writer.Write(lightColor2.g);
    writer.Write(lightColor2.b);

    writer.Write(lightColor3.r);
    writer.Write(lightColor3.g);
    writer.Write(lightColor3.b);

    writer.Write(lightColor4.r);
    writer.Write(lightColor4.g);
    writer.Write(lightColor4.b);

    writer.Write(lightColor5.r);
    writer.Write(lightColor5.g);
    writer.Write(lightColor5.b);

    // BinaryWriter throws on a null string, so null names are written as empty strings and load
    // back as "".
    writer.Write(placeName != null ? placeName : "");
    writer.Write(musicName != null ? musicName : "");
    writer.Write(ambientName != null ? ambientName : "");
    writer.Write((byte)audioSnapshot);

    // Clears the dirty flag and pushes the next possible save 30 units later on TimeManager's
    // realtime clock.
    needSave = false;
    nextTimeToSave = TimeManager.Instance.RealtimeSinceStartup + 30f;
  }

  /// <summary>
  /// Returns true only on the call that switches the chunk from loaded-but-hidden to rendered. It
  /// returns false if the chunk is already rendered, is not loaded, or has any neighbour that is
  /// not loaded yet, so callers can keep retrying it every frame.
  /// </summary>
  public bool Show()
  {
    if (!Rendered && Loaded)
    {
      if (!CheckAdjacentLoaded())
      {
        return false;
      }

      // The map editor runs the liquid update right away. Other scenes only flag it, so the work
      // happens in the regular update.
      if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
      {
        UpdateLiquid();
      }
      else
      {
        MarkNeedUpdateLiquid();
      }

      Rendered = true;

      return true;
    }

    return false;
  }

  /// <summary>
  /// Checks all eight surrounding chunks: four sides and four corners. `!chunk` uses Unity's object
  /// truth test, so a missing chunk and a destroyed chunk both count as not loaded.
  /// </summary>
  public bool CheckAdjacentLoaded()
  {
    Chunk chunk = region.GetChunk(ChunkId.x - 1, ChunkId.y);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x + 1, ChunkId.y);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x, ChunkId.y + 1);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x, ChunkId.y - 1);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x - 1, ChunkId.y + 1);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x + 1, ChunkId.y - 1);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x + 1, ChunkId.y + 1);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    chunk = region.GetChunk(ChunkId.x - 1, ChunkId.y - 1);
    if (!chunk || !chunk.Loaded)
    {
      return false;
    }

    return true;
  }

  /// <summary>
  /// Returns the chunk to an empty, unloaded state so it can be reused. It destroys item objects,
  /// lets go of entities, returns colliders to the pool, zeroes the grid arrays and resets the
  /// three loaded flags.
  /// </summary>
  private void ClearChunk()
  {
    for (int i = 0; i < items.Count; i++)
    {
      Destroy(items[i].gameObject);
    }
    items.Clear();
    // Drops any items still waiting to load, so they are not applied to the cleared grid
    // afterwards.
    itemsToLoad = null;

    // In the map editor, entities are also taken out of the editor's bounds registry before being
    // destroyed, so the editor keeps no stale bounds.
    if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
    {
      for (int i = 0; i < entities.Count; i++)
      {
        MapEditor.MapEditorManager.Instance.entities.Remove(entities[i].Entity.CharacterBounds);
        Destroy(entities[i].gameObject);
      }
    }
    else
    {
      for (int i = 0; i < entities.Count; i++)
      {
        if (entities[i] != null)
        {
          // Inactive entities are despawned. Active ones are only detached by setting their chunk
          // to null, so they stay alive after this chunk is cleared.
          if (!entities[i].gameObject.activeInHierarchy)
          {
            entities[i].Entity.Despawn();
          }
          else
          {
            entities[i].Entity.chunk = null;
          }
        }
      }
    }
    entities.Clear();
    entityValues.Clear();

    ClearMeshs();

    for (int i = 0; i < colliders.Count; i++)
    {
      ColliderPool.Instance.Return(colliders[i]);
    }
    colliders.Clear();

    indestructibleBlocks.Clear();
    Array.Clear(registeredBlocks, 0, registeredBlocks.Length);
    Array.Clear(blocks, 0, blocks.Length);
    Array.Clear(backBlocks, 0, backBlocks.Length);
    Array.Clear(ores, 0, ores.Length);
    Array.Clear(coverages, 0, coverages.Length);
    Array.Clear(options, 0, options.Length);
    Array.Clear(mapLight, 0, mapLight.Length);
    placeName = string.Empty;
    musicName = string.Empty;
    ambientName = string.Empty;
    audioSnapshot = Map.AudioSnapshot.DayCicle;
    Array.Clear(liquidType, 0, liquidType.Length);
    Array.Clear(liquidMass, 0, liquidMass.Length);
    Array.Clear(newLiquidMass, 0, newLiquidMass.Length);
    Loaded = false;
    ItemsLoaded = false;
    EntitiesLoaded = false;
  }

  public void AddIndestructibleBlock(WorldItem worldItem, int x, int y, bool isBack)
  {
    List<WorldItem> worldItems;
    // Key layout: back-layer cells add 50000 to the cell key, so front and back cells at the same
    // position use separate entries. The value is a list because several items can pin the same
    // cell, and the cell stays indestructible until every one of them has removed itself.
    indestructibleBlocks.TryGetValue(Utils.ConvertToKey(x, y) + (isBack ? 50000 : 0), out worldItems);
    if (worldItems == null)
    {
      worldItems = new List<WorldItem>();
      indestructibleBlocks.Add(Utils.ConvertToKey(x, y) + (isBack ? 50000 : 0), worldItems);
    }

    worldItems.Add(worldItem);
  }

  /// <summary>
  /// Removes one item's pin. If the list becomes empty it stays in the dictionary, and
  /// IsIndestructibleBlock treats an empty list as not indestructible.
  /// </summary>
  public void RemoveIndestructibleBlock(WorldItem worldItem, int x, int y, bool isBack)
  {
    List<WorldItem> worldItems;
    indestructibleBlocks.TryGetValue(Utils.ConvertToKey(x, y) + (isBack ? 50000 : 0), out worldItems);
    if (worldItems == null)
    {
      return;
    }
    worldItems.Remove(worldItem);
  }

  /// <summary>
  /// True only when at least one item still pins this cell in the given layer. A cell with no
  /// entry, or with an empty list, returns false.
  /// </summary>
  public bool IsIndestructibleBlock(int x, int y, bool isBack)
  {
    List<WorldItem> worldItems;
    indestructibleBlocks.TryGetValue(Utils.ConvertToKey(x, y) + (isBack ? 50000 : 0), out worldItems);
    if (worldItems != null && worldItems.Count > 0)
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Registers an item object that already exists with this chunk, using the item's own position
  /// and side. It does not instantiate anything. When checkMarking is false the footprint is
  /// trusted and no needed-block or marked-block checks run; otherwise nothing is changed if either
  /// check fails.
  /// </summary>
  public void SetItem(WorldItem worldItem, bool checkMarking = true, bool markToSave = true, bool checkActive = true)
  {
    bool chunkedLeft = false;
    bool chunkedRight = false;
    bool chunkedDown = false;
    int neededSetIndex = 0;
    if (checkMarking)
    {
      // Mirroring applies only when the item allows flipping and faces away from its default side.
      neededSetIndex = CheckNeededBlocks(worldItem.misc.neededBlocks, worldItem.x, worldItem.y, worldItem.misc.flipMarkedBlock && worldItem.Side != worldItem.misc.defaultSide);
    }

    if (!checkMarking || (neededSetIndex != -1 &&
          CheckMarkedBlocks(worldItem.misc.markedBlocks, worldItem.x, worldItem.y, worldItem.misc.flipMarkedBlock && worldItem.Side != worldItem.misc.defaultSide)))
    {
      items.Add(worldItem);

      // The multiplier is -1 only when the item allows flipping and does not face Left. It mirrors
      // each footprint x offset around the item's origin; for example, offset +2 from x = 5 lands
      // on x = 3.
      int directionMultiplier = (!worldItem.misc.flipMarkedBlock || worldItem.Side == SideDirection.Left) ? 1 : -1;
      foreach (MarkedBlock markedBlock in worldItem.misc.markedBlocks)
      {
        // A footprint cell in column 0, in column chunkSize - 1, or in row 0 lies on this chunk's
        // edge, so the chunk on that side also needs its block mesh rebuilt.
        if (worldItem.x + markedBlock.x == 0)
        {
          chunkedLeft = true;
        }
        else if (worldItem.x + markedBlock.x == chunkSize - 1)
        {
          chunkedRight = true;
        }

        if (worldItem.y + markedBlock.y == 0)
        {
          chunkedDown = true;
        }

        region.SetRegisteredBlock(this, worldItem.x + markedBlock.x * directionMultiplier, worldItem.y + markedBlock.y, new BlockItemMarked(worldItem, markedBlock.type));
      }

      // Indestructible pins always come from the first needed set in the list.
      foreach (NeededBlock neededBlock in worldItem.misc.neededBlocks[0].neededSet)
      {
        if (neededBlock.type == NeededType.BackNeededIndestructible)
        {
          region.AddIndestructibleBlock(worldItem, this, worldItem.x + neededBlock.x * directionMultiplier, worldItem.y + neededBlock.y, true);
        }
        else if (neededBlock.type == NeededType.NeededIndestructible)
        {
          region.AddIndestructibleBlock(worldItem, this, worldItem.x + neededBlock.x * directionMultiplier, worldItem.y + neededBlock.y, false);
        }
      }
      // Replays the item's saved active state. Passing false to Activate and Deactivate is how
      // this method calls them.
      if (checkActive)
      {
        if (worldItem.active)
        {
          worldItem.Activate(false);
        }
        else
        {
          worldItem.Deactivate(false);
        }
      }

      MarkNeedUpdateBlocks();
      Chunk chunk = region.GetChunk(chunkId.x - 1, chunkId.y);
      if (chunk && chunkedLeft)
      {
        chunk.MarkNeedUpdateBlocks();
      }

      chunk = region.GetChunk(chunkId.x + 1, chunkId.y);
      if (chunk && chunkedRight)
      {
        chunk.MarkNeedUpdateBlocks();
      }

      chunk = region.GetChunk(chunkId.x, chunkId.y - 1);
      if (chunk && chunkedDown)
      {
        chunk.MarkNeedUpdateBlocks();
      }

      if (markToSave)
      {
        MarkToSave();
      }
    }
  }

  /// <summary>
  /// Creates a new item from the Misc prefab at cell (x, y) and registers it. It returns the new
  /// WorldItem, or null when category rules or placement checks reject it. In that case nothing is
  /// instantiated or changed.
  /// </summary>
  public WorldItem SetItem(int x, int y, Misc item, bool checkMarking = true, SideDirection sideDirection = SideDirection.Left, bool placedByPlayer = true, bool markToSave = true, bool checkActive = true)
  {
    bool chunkedLeft = false;
    bool chunkedRight = false;
    bool chunkedDown = false;
    int neededSetIndex = 0;
    if (checkMarking)
    {
      neededSetIndex = CheckNeededBlocks(item.neededBlocks, x, y, item.flipMarkedBlock && sideDirection != item.defaultSide);
    }

    bool canBuild = false;
    // Flags may only be placed outside a map, in a region that allows cities, and with no city
    // nearby. Stockpiles may only be placed outside a map and inside a city. Every other category
    // can be placed.
    switch (item.Category)
    {
      case Category.Flag:
        if (region.map == null)
        {
          if (region.allowCity && !CityManager.Instance.HaveCityNearby(this))
          {
            canBuild = true;
          }
        }
        break;
      case Category.Stockpile:
        if (region.map == null)
        {
          if (City != null)
          {
            canBuild = true;
          }
        }
        break;
      default:
        canBuild = true;
        break;
    }

    if (canBuild)
    {
      if (!checkMarking || (neededSetIndex != -1 &&
            CheckMarkedBlocks(item.markedBlocks, x, y, item.flipMarkedBlock && sideDirection != item.defaultSide)))
      {
        // Depth staggering: the z position is cachedPos.z - 0.1, shifted by x * 0.01 toward the
        // camera for even columns and away for odd ones, plus or minus 0.05 depending on whether
        // the chunk column is even. For x = 4 in chunk column 2 that gives cachedPos.z - 0.1 -
        // 0.04 + 0.05 = cachedPos.z - 0.09. For x = 3 in chunk column 1 it gives cachedPos.z - 0.1
        // + 0.03 - 0.05 = cachedPos.z - 0.12.
        WorldItem worldItem = Instantiate(item.prefab, new Vector3(cachedPos.x + x * blockSize, cachedPos.y + y * blockSize, cachedPos.z - 0.1f + (x % 2 == 0 ? (x * -0.01f) : (x * 0.01f)) + (ChunkId.x % 2 == 0 ? 0.05f : -0.05f)), Quaternion.identity);
        worldItem.SetPosition(this, x, y);
        worldItem.Side = sideDirection;
        worldItem.placedByPlayer = placedByPlayer;
        // Init runs only after the position, side and placedByPlayer are set, so it can read all
        // three.
        worldItem.Init();
        items.Add(worldItem);

        int directionMultiplier = (!worldItem.misc.flipMarkedBlock || sideDirection == SideDirection.Left) ? 1 : -1;
        foreach (MarkedBlock markedBlock in item.markedBlocks)
        {
          if (worldItem.x + markedBlock.x == 0)
          {
            chunkedLeft = true;
          }
          else if (worldItem.x + markedBlock.x == chunkSize - 1)
          {
            chunkedRight = true;
          }

          if (worldItem.y + markedBlock.y == 0)
          {
            chunkedDown = true;
          }

          region.SetRegisteredBlock(this, x + markedBlock.x * directionMultiplier, y + markedBlock.y, new BlockItemMarked(worldItem, markedBlock.type));
        }

        foreach (NeededBlock neededBlock in item.neededBlocks[0].neededSet)
        {
          if (neededBlock.type == NeededType.BackNeededIndestructible)
          {
            region.AddIndestructibleBlock(worldItem, this, x + neededBlock.x * directionMultiplier, y + neededBlock.y, true);
          }
          else if (neededBlock.type == NeededType.NeededIndestructible)
          {
            region.AddIndestructibleBlock(worldItem, this, x + neededBlock.x * directionMultiplier, y + neededBlock.y, false);
          }
        }
        if (checkActive)
        {
          if (worldItem.active)
          {
            worldItem.Activate(false);
          }
          else
          {
            worldItem.Deactivate(false);
          }
        }

        MarkNeedUpdateBlocks();
        Chunk chunk = region.GetChunk(chunkId.x - 1, chunkId.y);
        if (chunk && chunkedLeft)
        {
          chunk.MarkNeedUpdateBlocks();
        }

        chunk = region.GetChunk(chunkId.x + 1, chunkId.y);
        if (chunk && chunkedRight)
        {
          chunk.MarkNeedUpdateBlocks();
        }

        chunk = region.GetChunk(chunkId.x, chunkId.y - 1);
        if (chunk && chunkedDown)
        {
          chunk.MarkNeedUpdateBlocks();
        }

        if (markToSave)
        {
          MarkToSave();
        }

        return worldItem;
      }
    }
    return null;
  }

  /// <summary>
  /// Removes an item from this chunk's list, then unregisters its footprint cells and
  /// indestructible pins and flags the affected meshes for a rebuild. It returns false, changing
  /// nothing further, when the item is not in this chunk's list. OnGeneratePickup still runs first
  /// in that case.
  /// </summary>
  public bool RemoveItem(WorldItem worldItem, bool generatePickup = true, bool destroy = true, bool markToSave = true)
  {
    bool chunkedLeft = false;
    bool chunkedRight = false;
    bool chunkedDown = false;
    bool chunkedUp = false;

    if (generatePickup)
    {
      worldItem.OnGeneratePickup();
    }

    if (items.Remove(worldItem))
    {
      // Each drop entry rolls its own quantity, and every unit becomes a separate pickup. Each
      // pickup is placed at the centre of the item's origin cell, shifted sideways by a random
      // amount up to 0.3, and given a random tilt of about 30 degrees either way.
      if (generatePickup && worldItem.misc.drops.Count > 0)
      {
        for (int i = 0; i < worldItem.misc.drops.Count; i++)
        {
          ItemQuantity drop = worldItem.misc.drops[i].GenerateDrop();
          if (drop.quantity > 0)
          {
            for (int j = 0; j < drop.quantity; j++)
            {
              Pickup pickup = Instantiate(pickupBlock, new Vector3(cachedPos.x + (worldItem.x * blockSize) + (blockSize / 2) + UnityEngine.Random.Range(-0.3f, 0.3f), cachedPos.y + (worldItem.y * blockSize) + (blockSize / 2), 0), Quaternion.identity);
              pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));
              pickup.Item = drop.item;
            }
          }
        }
      }

      int directionMultiplier = (!worldItem.misc.flipMarkedBlock || worldItem.Side == SideDirection.Left) ? 1 : -1;
      foreach (MarkedBlock markedBlock in worldItem.misc.markedBlocks)
      {
        if (worldItem.x + markedBlock.x == 0)
        {
          chunkedLeft = true;
        }
        else if (worldItem.x + markedBlock.x == chunkSize - 1)
        {
          chunkedRight = true;
        }
        if (worldItem.y + markedBlock.y == 0)
        {
          chunkedDown = true;
        }
        // Unlike placement, removal also checks the top row, so the chunk above is flagged when
        // the footprint reaches row chunkSize - 1.
        if (worldItem.y + markedBlock.y == chunkSize - 1)
        {
          chunkedUp = true;
        }

        // Cells are cleared at the same mirrored offsets used when the item was placed.
        region.SetRegisteredBlock(this, worldItem.x + markedBlock.x * directionMultiplier, worldItem.y + markedBlock.y, default(BlockItemMarked));
        // In the Region scene, clearing a Stackable cell asks the region to remove any item at
        // that cell that may depend on it.
        if (markedBlock.type == MarkedType.Stackable && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
          region.RemoveItemIfNeeded(this, worldItem.x + markedBlock.x * directionMultiplier, worldItem.y + markedBlock.y, false);
        }
      }

      foreach (NeededBlock neededBlock in worldItem.misc.neededBlocks[0].neededSet)
      {
        if (neededBlock.type == NeededType.BackNeededIndestructible)
        {
          region.RemoveIndestructibleBlock(worldItem, this, worldItem.x + neededBlock.x * directionMultiplier, worldItem.y + neededBlock.y, true);
        }
        else if (neededBlock.type == NeededType.NeededIndestructible)
        {
          region.RemoveIndestructibleBlock(worldItem, this, worldItem.x + neededBlock.x * directionMultiplier, worldItem.y + neededBlock.y, false);
        }
      }

      // With destroy set to false the GameObject is kept, so the caller can reuse or move the
      // item.
      if (destroy)
      {
        Destroy(worldItem.gameObject);
      }

      MarkNeedUpdateBlocks();
      if (chunkedLeft)
      {
        Chunk chunk = region.GetChunk(chunkId.x - 1, chunkId.y);
        if (chunk != null)
        {
          chunk.MarkNeedUpdateBlocks();
        }
      }
      if (chunkedRight)
      {
        Chunk chunk = region.GetChunk(chunkId.x + 1, chunkId.y);
        if (chunk != null)
        {
          chunk.MarkNeedUpdateBlocks();
        }
      }
      if (chunkedDown)
      {
        Chunk chunk = region.GetChunk(chunkId.x, chunkId.y - 1);
        if (chunk != null)
        {
          chunk.MarkNeedUpdateBlocks();
        }
      }
      if (chunkedUp)
      {
        Chunk chunk = region.GetChunk(chunkId.x, chunkId.y + 1);
        if (chunk != null)
        {
          chunk.MarkNeedUpdateBlocks();
        }
      }

      if (markToSave)
      {
        MarkToSave();
      }

      return true;
    }

    return false;
  }

  /// <summary>
  /// Finds the item through this chunk's registered cells, so x and y must be local indices between
  /// 0 and chunkSize - 1. It returns false when no item is registered at that cell.
  /// </summary>
  public bool RemoveItem(int x, int y, bool generatePickup = true, bool destroy = true, bool markToSave = true)
  {
    BlockItemMarked markedBlock = registeredBlocks[x, y];
    if (markedBlock.worldItem != null)
    {
      return RemoveItem(markedBlock.worldItem, generatePickup, destroy, markToSave);
    }
    return false;
  }

  /// <summary>
  /// Damage block in position. Return true if the block is destroyed.
  /// </summary>
  public bool DamageBlock(byte damage, int x, int y, int side, bool isBack = false, bool generatePickupIfDestroyed = true, bool playParticleIfDestroyed = true)
  {
    // The back layer is damaged only when isBack is set, a back block exists and the cell is not
    // pinned. If any of these fails, including isBack with an empty back cell, the code falls
    // through to the front-layer branch.
    if (isBack && backBlocks[x, y] > 0 && !IsIndestructibleBlock(x, y, isBack))
    {
      // Damage is summed as an int and capped at 255 before it is stored, so it cannot wrap
      // around. For example, 250 + 10 is stored as 255.
      if (backBlockDamage[x, y] + damage > 255)
      {
        backBlockDamage[x, y] = 255;
      }
      else
      {
        backBlockDamage[x, y] += damage;
      }

      float damageValue;
      // Progress is stored damage divided by block resistance. With resistance 100, hits of 60 and
      // then 50 give 0.6 and then 1.1, so the second hit destroys the block.
      damageValue = (float)backBlockDamage[x, y] / (float)ItemDatabase.Instance.GetItem<Block>(backBlocks[x, y]).resistance;

      BlockCrack crack;
      // Crack keys follow the same scheme as the pins: back-layer cracks add 50000 to the cell
      // key.
      cracks.TryGetValue(Utils.ConvertToKey(x, y) + 50000, out crack);

      if (damageValue >= 1f)
      {
        MapBlockData mapBlockData;
        // When the region has a map with data for this cell's planet position, removal goes
        // through the map so the map's record changes too. Otherwise the block is only removed
        // locally.
        if (region.map != null && region.map.TryGetMapBlockData(region.GetPlanetPosition(this, x, y), out mapBlockData))
        {
          region.map.SetBackBlock((ushort)BlockID.None, region.GetPlanetPosition(this, x, y), true, generatePickupIfDestroyed, playParticleIfDestroyed);
        }
        else
        {
          RemoveBlock(x, y, true, generatePickupIfDestroyed, playParticleIfDestroyed);
        }

        backBlockDamage[x, y] = 0;

        if (crack != null)
        {
          cracks.Remove(Utils.ConvertToKey(x, y) + 50000);
          // Assigning to BlockCrackPool hands the crack object back to the pool. Reading
          // BlockCrackPool, as below, takes one out.
          GameManager.Instance.BlockCrackPool = crack;
        }

        return true;
      }

      if (crack == null)
      {
        crack = GameManager.Instance.BlockCrackPool;
        cracks.Add(Utils.ConvertToKey(x, y) + 50000, crack);
        crack.SetCrack(this, x, y, damageValue, true);
      }
      else
      {
        crack.UpdateCrack(damageValue);
      }

      return false;
    }
    else
    {
      // A cell covered by an item's footprint passes the damage to that item, and the result is
      // whatever the item's Damage returns.
      if (registeredBlocks[x, y].type != MarkedType.None)
      {
        return registeredBlocks[x, y].worldItem.Damage(damage, side);
      }
      else
      {
        if (blocks[x, y] > 0 && !IsIndestructibleBlock(x, y, isBack))
        {
          if (blockDamage[x, y] + damage > 255)
          {
            blockDamage[x, y] = 255;
          }
          else
          {
            blockDamage[x, y] += damage;
          }

          float damageValue;
          // A cell with an ore uses the ore's resistance instead of the block's resistance.
          if (ores[x, y] == 0)
          {
            damageValue = (float)blockDamage[x, y] / (float)ItemDatabase.Instance.GetItem<Block>(blocks[x, y]).resistance;
          }
          else
          {
            damageValue = (float)blockDamage[x, y] / (float)ItemDatabase.Instance.GetItem<Ore>(ores[x, y]).resistance;
          }

          BlockCrack crack;
          cracks.TryGetValue(Utils.ConvertToKey(x, y), out crack);
          if (damageValue >= 1f)
          {
            MapBlockData mapBlockData;
            if (region.map != null && region.map.TryGetMapBlockData(region.GetPlanetPosition(this, x, y), out mapBlockData))
            {
              region.map.SetFrontBlock((ushort)BlockID.None, region.GetPlanetPosition(this, x, y), false, generatePickupIfDestroyed, playParticleIfDestroyed);
            }
            else
            {
              RemoveBlock(x, y, false, generatePickupIfDestroyed, playParticleIfDestroyed);
            }

            blockDamage[x, y] = 0;

            if (crack != null)
            {
              cracks.Remove(Utils.ConvertToKey(x, y));
              GameManager.Instance.BlockCrackPool = crack;
            }

            return true;
          }

          if (crack == null)
          {
            crack = GameManager.Instance.BlockCrackPool;
            cracks.Add(Utils.ConvertToKey(x, y), crack);
            crack.SetCrack(this, x, y, damageValue, false);
          }
          else
          {
            crack.UpdateCrack(damageValue);
          }

          return false;
        }
        else
        {
          return false;
        }
      }
    }
  }

  /// <summary>
  /// Checks that every footprint cell is free. A cell may hold a solid block only if a building is
  /// there, and it must not be registered to an item other than ignore. Passing the item itself as
  /// ignore lets it test a footprint that overlaps its current one. When flip is set each x offset
  /// is negated, and an empty list passes.
  /// </summary>
  public bool CheckMarkedBlocks(List<MarkedBlock> markedBlocks, int originX, int originY, bool flip, WorldItem ignore = null)
  {
    foreach (var markedBlock in markedBlocks)
    {
      MarkedBlock currentMarkedBlock = markedBlock;
      if (flip)
      {
        currentMarkedBlock.x *= -1;
      }

      BlockID marked = region.GetBlock(this, originX + currentMarkedBlock.x, originY + currentMarkedBlock.y);
      if (!region.GetBuilding(this, originX + currentMarkedBlock.x, originY + currentMarkedBlock.y) && marked != BlockID.None && marked != BlockID.AirBlock)
      {
        return false;
      }

      if (region.GetRegisteredBlock(this, originX + currentMarkedBlock.x, originY + currentMarkedBlock.y).type != MarkedType.None)
      {
        if (ignore == null || region.GetRegisteredBlock(this, originX + currentMarkedBlock.x, originY + currentMarkedBlock.y).worldItem != ignore)
        {
          return false;
        }
      }
    }

    return true;
  }

  /// <summary>
  /// Returns the index of the first needed set whose every cell is satisfied, or -1 if none is. An
  /// empty list of sets therefore gives -1, while a set with no cells is satisfied at once. For
  /// example, if set 0 fails and set 1 passes, the result is 1.
  /// </summary>
  public int CheckNeededBlocks(List<NeededSet> neededBlocks, int originX, int originY, bool flip)
  {
    for (int i = 0; i < neededBlocks.Count; i++)
    {
      bool valid = true;
      CoverageID neededCoverage = neededBlocks[i].neededCoverage;
      for (int j = 0; j < neededBlocks[i].neededSet.Count; j++)
      {
        var neededBlock = neededBlocks[i].neededSet[j];
        if (flip)
        {
          neededBlock.x *= -1;
        }

        BlockID need;
        // Back requirements: on a building cell, a solid block in either the back or the front
        // layer is enough. Elsewhere the back block itself must be something other than None or
        // AirBlock.
        if (neededBlock.type == NeededType.BackNeeded || neededBlock.type == NeededType.BackNeededIndestructible)
        {
          need = region.GetBlock(this, originX + neededBlock.x, originY + neededBlock.y);
          BlockID background = region.GetBlock(this, originX + neededBlock.x, originY + neededBlock.y, true);
          if (region.GetBuilding(this, originX + neededBlock.x, originY + neededBlock.y))
          {
            if (background == BlockID.None || background == BlockID.AirBlock)
            {
              if (need == BlockID.None || need == BlockID.AirBlock)
              {
                valid = false;
                break;
              }
            }
          }
          else
          {
            if (background == BlockID.None || background == BlockID.AirBlock)
            {
              valid = false;
              break;
            }
          }
        }
        else
        {
          need = region.GetBlock(this, originX + neededBlock.x, originY + neededBlock.y);
          // Front requirements: the cell must hold a solid block, or be a Stackable footprint cell
          // of another item. When the set names a coverage, the cell's coverage must also match
          // it.
          if ((need == BlockID.None || need == BlockID.AirBlock) && region.GetRegisteredBlock(this, originX + neededBlock.x, originY + neededBlock.y).type != MarkedType.Stackable)
          {
            valid = false;
            break;
          }
          if (neededCoverage != CoverageID.None)
          {
            if (region.GetCoverage(this, originX + neededBlock.x, originY + neededBlock.y) != neededCoverage)
            {
              valid = false;
              break;
            }
          }
        }

        bool check = false;
        // A non-empty allowedBlocks list narrows which front block id counts as support. For back
        // requirements it is also the front id that is compared. An empty list allows any block.
        if (neededBlocks[i].allowedBlocks.Count > 0)
        {
          for (int k = 0; k < neededBlocks[i].allowedBlocks.Count; k++)
          {
            if (need == neededBlocks[i].allowedBlocks[k])
            {
              check = true;
              break;
            }
          }
        }
        else
        {
          check = true;
        }

        if (!check)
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
  /// Back placement needs an empty back cell plus support, which is a tip match for tip-rendered
  /// blocks or any solid back or front block among the eight neighbours. Front placement needs a
  /// cell with no item and no block, since AirBlock counts as occupied here. It also needs a back
  /// block behind it or any of the eight neighbouring front blocks.
  /// </summary>
  public bool CanPlaceBlock(int x, int y, bool isBack = false)
  {
    if (isBack)
    {
      if (region.GetBlock(this, x, y, true) != BlockID.None)
      {
        return false;
      }

      Block block = ItemDatabase.Instance.GetItem<Block>(isBack ? (int)backBlocks[x, y] : (int)blocks[x, y]);
      if (block != null && block.renderType == Block.RenderType.BlockTip)
      {
        int top1 = (int)region.GetBlock(this, x, y - 1, isBack);
        int top2 = (int)region.GetBlock(this, x, y - 1, isBack);
        int top3 = (int)region.GetBlock(this, x, y - 1, isBack);
        int top4 = (int)region.GetBlock(this, x, y - 1, isBack);
        if (top1 == block.tipID || top1 == block.tipID2 || top2 == block.tipID || top2 == block.tipID2 || top3 == block.tipID || top3 == block.tipID2 || top4 == block.tipID || top4 == block.tipID2)
        {
          return true;
        }
      }
      else if (region.GetBlock(this, x, y - 1, true) != BlockID.None ||
        region.GetBlock(this, x, y + 1, true) != BlockID.None ||
        region.GetBlock(this, x + 1, y, true) != BlockID.None ||
        region.GetBlock(this, x - 1, y, true) != BlockID.None ||
        region.GetBlock(this, x + 1, y + 1, true) != BlockID.None ||
        region.GetBlock(this, x + 1, y - 1, true) != BlockID.None ||
        region.GetBlock(this, x - 1, y + 1, true) != BlockID.None ||
        region.GetBlock(this, x - 1, y - 1, true) != BlockID.None ||
        region.GetBlock(this, x, y - 1, false) != BlockID.None ||
        region.GetBlock(this, x, y + 1, false) != BlockID.None ||
        region.GetBlock(this, x + 1, y, false) != BlockID.None ||
        region.GetBlock(this, x - 1, y, false) != BlockID.None ||
        region.GetBlock(this, x + 1, y + 1, false) != BlockID.None ||
        region.GetBlock(this, x + 1, y - 1, false) != BlockID.None ||
        region.GetBlock(this, x - 1, y + 1, false) != BlockID.None ||
        region.GetBlock(this, x - 1, y - 1, false) != BlockID.None
      )
      {
        return true;
      }

      return false;
    }
    else
    {
      if (region.GetRegisteredBlock(this, x, y).worldItem != null)
      {
        return false;
      }


      if (region.GetBlock(this, x, y) != BlockID.None)
      {
        return false;
      }

      if (region.GetBlock(this, x, y, true) != BlockID.None ||
          region.GetBlock(this, x, y - 1) != BlockID.None ||
          region.GetBlock(this, x, y + 1) != BlockID.None ||
          region.GetBlock(this, x + 1, y) != BlockID.None ||
          region.GetBlock(this, x - 1, y) != BlockID.None ||
          region.GetBlock(this, x + 1, y + 1) != BlockID.None ||
          region.GetBlock(this, x + 1, y - 1) != BlockID.None ||
          region.GetBlock(this, x - 1, y + 1) != BlockID.None ||
          region.GetBlock(this, x - 1, y - 1) != BlockID.None
        )
      {
        return true;
      }

      return false;
    }
  }

  /// <summary>
  /// Writes block id into the chosen layer and returns true, or returns false when the cell is
  /// taken and replace is false, or when a tip block has no valid support. A successful write flags
  /// the mesh for a rebuild, records the change for the matching visual plane and marks the chunk
  /// to save.
  /// </summary>
  public bool SetBlock(int x, int y, BlockID id, bool isBack = false, bool replace = false, bool updateLight = true)
  {
    // A front Temple cell can always be overwritten, because replace is forced on.
    if (!isBack && blocks[x, y] == (ushort)BlockID.Temple)
    {
      replace = true;
    }

    if (isBack)
    {
      if (replace || backBlocks[x, y] == (ushort)BlockID.None)
      {
        Block block = ItemDatabase.Instance.GetItem<Block>((int)id);
        if (block.renderType != Block.RenderType.BlockTip ||
            region.CheckTipBlock(this, x, y, block.tipID, block.tipID2, true))
        {
          // The placement sound plays only in the Region scene.
          if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
          {
            SetBlockSound(x, y, id);
          }

          backBlocks[x, y] = (ushort)id;

          MarkNeedUpdateBackBlocks();

          MarkChangedChunk(x, y, VisualPlane.Background);

          MarkToSave();

          return true;
        }
      }

      return false;
    }
    else
    {
      if (replace || blocks[x, y] == (ushort)BlockID.None)
      {
        // A front block may be written on a building cell, or when the id is AirBlock or None.
        // Otherwise it needs a cell that no item's footprint covers.
        if (GetBuilding(x, y) || id == BlockID.AirBlock || id == BlockID.None || registeredBlocks[x, y].type == MarkedType.None)
        {
          Block block = ItemDatabase.Instance.GetItem<Block>((int)id);
          if (block.renderType != Block.RenderType.BlockTip ||
            region.CheckTipBlock(this, x, y, block.tipID, block.tipID2, false))
          {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
              SetBlockSound(x, y, id);
            }

            // Ids strictly between None and Temple remove any liquid in the cell. Both mass arrays
            // are zeroed so the liquid update does not bring it back.
            if (liquidType[x, y] != LiquidID.None && id > BlockID.None && id < BlockID.Temple)
            {
              liquidType[x, y] = LiquidID.None;
              liquidMass[x, y] = 0;
              newLiquidMass[x, y] = 0;
              MarkNeedUpdateLiquid();
            }

            blocks[x, y] = (ushort)id;
            // Placing a solid block outside a building removes any coverage found on the cell
            // below, at y - 1.
            if (id != BlockID.AirBlock && !GetBuilding(x, y))
            {
              region.RemoveCoverageIfFound(this, x, y - 1);
            }

            MarkNeedUpdateBlocks();

            MarkChangedChunk(x, y, VisualPlane.Middleground);

            MarkToSave();

            return true;
          }
        }
      }

      return false;
    }
  }
}
