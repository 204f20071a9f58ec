/*
 * Represents one placed object on a chunk's grid. It holds the object's cell position, facing,
 * on/off state and damage, finds its behaviour components on its children, and reads and writes
 * itself as a versioned binary record. On load, SetPosition runs before Init, and Init calls
 * SearchReferences, whose interface fields the Is* properties, actions and saving all rely on.
 * Saving follows one of three routes: SaveInMap in the map editor, ResaveItem on
 * Region.Instance.map when a map is loaded, and chunk.MarkToSave otherwise. LoadFromStream and
 * DiscardFromStream must consume exactly the bytes SaveToStream writes for each version, so that
 * the reader stays aligned on the next record. Growing and ChangeItem replace the object through
 * chunk.SetItem and then destroy the old GameObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// In the Unity scene view, clicking any child sprite selects this root object.
/// </summary>
[SelectionBase]
public class WorldItem : MonoBehaviour {
    /// <summary>
    /// Set by Enable and Disable and stored in each saved record; Activate can force it to false
    /// when the item stands in water.
    /// </summary>
    public bool active = true;
    /// <summary>
    /// Assigning this field directly skips the map resave that the AllowInteraction setter
    /// performs.
    /// </summary>
    public bool allowInteraction = true;
    [SerializeField]
    private SideDirection side;
    /// <summary>
    /// Played by Enable and stopped by Disable, so the effects follow the active state.
    /// </summary>
    public List<Particle> particles = new List<Particle>();
    public SideDirection Side {
        get {
            return side;
        }
        set {
            // Items that cannot turn keep both their sprite scale and their stored side unchanged.
            if (misc.allowChangeSide) {
                if (spriteTransform == null) {
                    // The sprite is taken to be the first child. It is cached on first use, so the
                    // object needs at least one child.
                    spriteTransform = transform.GetChild(0);
                }
                // The sprite is mirrored when the new side differs from misc.defaultSide in
                // whether it is zero. For example, value 0 with default 0 gives 1, value 0 with
                // default 1 gives -1, value 1 with default 0 gives -1, and value 1 with default 1
                // gives 1.
                spriteTransform.localScale = new Vector3((int)value == 0 ? (int)misc.defaultSide == 0 ? 1 : -1 : (int)misc.defaultSide == 0 ? -1 : 1, 1f, 1f);
                side = value;
            }
        }
    }

    public bool AllowInteraction {
        get {
            return allowInteraction;
        }

        set {
            allowInteraction = value;
            // The change is rewritten into the map only when a map is loaded and it already has a
            // block entry at this item's planet position. In every other case only the flag
            // changes.
            if (Region.Instance.map != null) {
                if (Region.Instance.map.TryGetMapBlockData(Region.Instance.GetPlanetPosition(chunk, x, y), out MapBlockData mapBlockData)) {
                    Region.Instance.map.ResaveItem(this, Region.Instance.GetPlanetPosition(chunk, x, y));
                }
            }
        }
    }

    /// <summary>
    /// Must run before anything reads rx or ry. LoadFromStream calls it after reading the cell and
    /// before Init.
    /// </summary>
    public void SetPosition(Chunk chunk, int x, int y) {
        this.chunk = chunk;
        this.x = x;
        this.y = y;
        // Chunks are 32 cells wide, so rx and ry are absolute block coordinates. For chunk (2,-1)
        // and cell (5,7), rx = 64+5 = 69 and ry = -32+7 = -25.
        rx = (chunk.ChunkId.x * 32) + x;
        ry = (chunk.ChunkId.y * 32) + y;
    }

    /// <summary>
    /// Written as the first byte of every record. Readers branch on it: records before version 2
    /// have no allowInteraction flag, and records before version 4 carry a baseData flag and the
    /// older positional custom-data layout.
    /// </summary>
    public const byte version = 4;

    #region Equitables
    public Misc misc;
    public Chunk chunk;
    /// <summary>
    /// x and y are the cell inside the chunk and are saved as single bytes. rx and ry are absolute
    /// coordinates derived by SetPosition.
    /// </summary>
    public int x, y, rx, ry;
    public byte damage;
    public bool placedByPlayer;
    public bool disableOnWater;

    /// <summary>
    /// The interface fields below are filled by SearchReferences. If several components implement
    /// the same interface, the last one found replaces the earlier ones.
    /// </summary>
    public ICustomData[] customDatas;
    public ICustomGrow customGrow;
    public IFlammable flammable;
    public IInteractable interactable;
    public IHarvestable harvestable;
    public IAssignable assignable;
    public ICustomActivation customActivation;
    public ILanding landing;
    public IWaterable waterable;
    public ILocked lockable;
    public IPermission permissible;
    public IContainer container;
    #endregion

    #region Custom Data
    /// <summary>
    /// Time at which growth started. Zero means it has not been stamped yet. It is saved only when
    /// the item was placed by a player and its Misc can grow.
    /// </summary>
    public double timeSpawned;
    /// <summary>
    /// Pending loot rolls. Start turns them into container contents once and then sets this to
    /// null, so the next save writes a count of 0.
    /// </summary>
    public List<ItemIdContainer> itemsToSpawn;
    #endregion

    private Transform spriteTransform;
    private Animator anim;
    /// <summary>
    /// Read only from records older than version 4. When true, that record has no custom-data
    /// block.
    /// </summary>
    public bool baseData;
    /// <summary>
    /// removed is set by Remove and makes every Is* property report false. markToSaveOnStart lets
    /// Start save a growth timestamp that Init has just stamped.
    /// </summary>
    private bool removed, markToSaveOnStart;
    #region Loading
    /// <summary>
    /// Expects misc, chunk, x and y to be set already. LoadFromStream assigns itemsToSpawn after
    /// Init returns, but Start still sees it, because Unity runs Start later.
    /// </summary>
    public void Init() {
        anim = GetComponent<Animator>();
        // The first time a player-placed growable item appears in the Region scene, its growth
        // clock starts at the current time. The flag makes sure that stamp is saved.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && timeSpawned == 0 && misc.canGrow && placedByPlayer) {
            timeSpawned = TimeManager.Instance.CurrentTime;
            markToSaveOnStart = true;
        }
        // Allocated once and reused by every Damage call, which refreshes their values before
        // raising events.
        damageEventArgs = new DamageEventArgs();
        deathEventArgs = new DeathEventArgs();
        // Must come before the Init calls below, because those calls use the interface fields it
        // fills.
        SearchReferences();
        if (interactable != null) {
            interactable.Init(this);
        }
        if (assignable != null) {
            assignable.Init(this);
        }
        if (waterable != null) {
            waterable.Init(this);
        }
        // Growth runs only in the Region scene. A component implementing ICustomGrow takes the
        // place of the built-in GrowCheck coroutine.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
            if (misc.canGrow && placedByPlayer) {
                if (customGrow != null) {
                    customGrow.GrowCheck();
                } else {
                    StartCoroutine(GrowCheck());
                }
            }
        }
    }

    void Start() {
        bool marked = false;
        // Loot is not rolled in the map editor, so the authored loot list stays as saved data
        // there.
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor) {
            if (IsContainer) {
                if (itemsToSpawn != null) {
                    // A new generator seeded from the clock is created for each loot roll, and
                    // each container entry rolls its own quantity from it.
                    System.Random random = new System.Random();
                    for (int i = 0; i < itemsToSpawn.Count; i++) {
                        ItemIdQuantity itemIdQuantity = itemsToSpawn[i].Generate(random);
                        // Rolls of zero quantity and ids that ItemDatabase cannot resolve add
                        // nothing to the container.
                        if (itemIdQuantity.quantity > 0) {
                            Item item = ItemDatabase.Instance.GetItem(itemIdQuantity.id);
                            if (item != null) {
                                container.AddItem(item, itemIdQuantity.quantity);
                            }
                        }
                    }
                    // Cleared so that the loot is rolled only once for this object.
                    itemsToSpawn = null;
                    marked = true;
                }
            }
        }
        // marked is set once the loot list has been rolled, so the filled container is saved.
        if (marked || markToSaveOnStart) {
            StartCoroutine(DelayMarkToSave());
        }
    }

    /// <summary>
    /// Waits half a second and then saves the item. It routes the save like Enable does, except
    /// that it never calls SaveInMap.
    /// </summary>
    private IEnumerator DelayMarkToSave() {
        yield return new WaitForSeconds(0.5f);
        if (Region.Instance.map != null) {
            SaveInMapChanges();
        } else {
            chunk.MarkToSave();
        }
    }
    #endregion

    #region References
    /// <summary>
    /// GetComponentsInChildren includes this GameObject's own components. Fields are not cleared
    /// first, so calling it again keeps earlier references for interfaces it no longer finds.
    /// </summary>
    public void SearchReferences() {
        MonoBehaviour[] monoBehaviours = GetComponentsInChildren<MonoBehaviour>();
        for (int i = 0; i < monoBehaviours.Length; i++) {
            // Each interface is tested separately, so one component can fill several fields at
            // once.
            if (monoBehaviours[i] is IInteractable) {
                interactable = monoBehaviours[i] as IInteractable;
            }
            if (monoBehaviours[i] is IHarvestable) {
                harvestable = monoBehaviours[i] as IHarvestable;
            }
            if (monoBehaviours[i] is ICustomGrow) {
                customGrow = monoBehaviours[i] as ICustomGrow;
            }
            if (monoBehaviours[i] is IFlammable) {
                flammable = monoBehaviours[i] as IFlammable;
            }
            if (monoBehaviours[i] is ICustomActivation) {
                customActivation = monoBehaviours[i] as ICustomActivation;
            }
            if (monoBehaviours[i] is ILanding) {
                landing = monoBehaviours[i] as ILanding;
            }
            if (monoBehaviours[i] is IAssignable) {
                assignable = monoBehaviours[i] as IAssignable;
            }
            if (monoBehaviours[i] is IWaterable) {
                waterable = monoBehaviours[i] as IWaterable;
            }
            if (monoBehaviours[i] is ILocked) {
                lockable = monoBehaviours[i] as ILocked;
            }
            if (monoBehaviours[i] is IPermission) {
                permissible = monoBehaviours[i] as IPermission;
            }
            if (monoBehaviours[i] is IContainer) {
                container = monoBehaviours[i] as IContainer;
            }
        }
        // This order sets the order in which SaveToStream writes custom records. Version 4 loading
        // looks records up by type, but the legacy path loads them by index in this same order.
        customDatas = GetComponentsInChildren<ICustomData>();
    }

    /// <summary>
    /// With markToSave false, only the particles and the flag change. Activate uses this when it
    /// starts effects without writing a save.
    /// </summary>
    public void Enable(bool markToSave) {
        for (int i = 0; i < particles.Count; i++) {
            particles[i].Play();
        }
        active = true;
        if (markToSave) {
            // In the map editor the record is written straight into the map. Elsewhere it goes to
            // map changes when a map is loaded, and otherwise the chunk is marked dirty.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor) {
                SaveInMap();
            } else {
                if (Region.Instance.map != null) {
                    SaveInMapChanges();
                } else {
                    chunk.MarkToSave();
                }
            }
        }
    }

    /// <summary>
    /// Mirrors Enable: particles stop, the flag clears, and the save is routed the same way.
    /// </summary>
    public void Disable(bool markToSave) {
        for (int i = 0; i < particles.Count; i++) {
            particles[i].Stop();
        }
        active = false;
        if (markToSave) {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor) {
                SaveInMap();
            } else {
                if (Region.Instance.map != null) {
                    SaveInMapChanges();
                } else {
                    chunk.MarkToSave();
                }
            }
        }
    }

    /// <summary>
    /// When disableOnWater is set, a marked block holding liquid with mass above 10 forces the item
    /// off without saving and returns early, so customActivation is not called. For example, a
    /// marked offset of (0,1) at cell (4,6) checks the liquid at (4,7).
    /// </summary>
    public void Activate(bool markToSave) {
        if (disableOnWater) {
            for (int i = 0; i < misc.markedBlocks.Count; i++) {
                LiquidBlock liquidBlock = Region.Instance.GetLiquid(chunk, x + misc.markedBlocks[i].x, y + misc.markedBlocks[i].y);
                if (liquidBlock.id != 0) {
                    if (liquidBlock.mass > 10) {
                        Disable(false);
                        return;
                    }
                }
            }
        }
        // A custom activation component fully replaces Enable, so it is responsible for its own
        // state and saving.
        if (customActivation != null) {
            customActivation.Activate(markToSave);
        } else {
            Enable(markToSave);
        }
    }

    public void Deactivate(bool markToSave) {
        if (customActivation != null) {
            customActivation.Deactivate(markToSave);
        } else {
            Disable(markToSave);
        }
    }

    /// <summary>
    /// Every toggle saves, because it passes markToSave as true.
    /// </summary>
    public void ToogleActive() {
        if (active) {
            Deactivate(true);
        } else {
            Activate(true);
        }
    }

    /// <summary>
    /// These properties report false after Remove even though the component references are still
    /// set. This stops removed items from offering actions.
    /// </summary>
    public bool IsInteractable {
        get {
            return interactable != null && !removed;
        }
    }

    public bool IsHarvestable {
        get {
            return harvestable != null && !removed;
        }
    }

    public bool IsLandable {
        get {
            return landing != null && !removed;
        }
    }

    public bool IsAssignable {
        get {
            return assignable != null && !removed;
        }
    }

    public bool IsWaterable {
        get {
            return waterable != null && !removed;
        }
    }

    public bool IsContainer {
        get {
            return container != null && !removed;
        }
    }
    #endregion

    #region Actions
    public void Interact() {
        if (interactable != null) {
            interactable.InteractAction();
        }
    }

    public void Interact(EntityManager.Entity entity) {
        if (interactable != null) {
            interactable.InteractAction(entity);
        }
    }

    public void Assign() {
        if (assignable != null) {
            assignable.AssignAction();
        }
    }

    /// <summary>
    /// True only for a valid index into misc.neededBlocks. With 3 entries, 0 to 2 return true,
    /// while -1 (the value callers treat as failure) and 3 return false.
    /// </summary>
    public bool SetNeededMatch(int match) {
        return match >= 0 && match < misc.neededBlocks.Count;
    }

    public bool Rematch() {
        // The block pattern is checked mirrored when the Misc allows flipping and the current side
        // differs from its default side.
        return SetNeededMatch(chunk.CheckNeededBlocks(misc.neededBlocks, x, y, misc.flipMarkedBlock && Side != misc.defaultSide));
    }

    public delegate void LandingChanged(string message);

    #region Damage
    public event EventHandler<DamageEventArgs> ItemDamage;
    public event EventHandler<DeathEventArgs> ItemDeath;
    DamageEventArgs damageEventArgs;
    DeathEventArgs deathEventArgs;

    /// <summary>
    /// Returns true when this hit pushes damage above misc.resistance. For example, with resistance
    /// 5 and damage 3, a hit of 3 makes 6 and destroys the item, while reaching exactly 5 leaves it
    /// standing.
    /// </summary>
    public bool Damage(byte amount, int side) {
        damage += amount;
        if (damage > misc.resistance) {
            // With customDeath, this method removes nothing. Death is left to ItemDeath
            // subscribers, and nothing happens if there are none.
            if (misc.customDeath) {
                if (ItemDeath != null) {
                    deathEventArgs.UpdateEventArgs(amount, side);
                    ItemDeath.Invoke(this, deathEventArgs);
                }
            } else {
                if (Region.Instance.map != null) {
                    Vector2i planetPosition = Region.Instance.GetPlanetPosition(chunk, x, y);
                    // An item that has a map block entry is removed through the map, so the map
                    // data changes with it. Without an entry the item is removed from its chunk
                    // directly.
                    if (Region.Instance.map.TryGetMapBlockData(planetPosition, out MapBlockData mapBlockData)) {
                        Region.Instance.map.RemoveItem(planetPosition, true, true);
                    } else {
                        Remove();
                    }
                } else {
                    Remove();
                }
            }
            return true;
        } else {
            // Non-lethal hits either raise ItemDamage, when customDamage is set and there are
            // subscribers, or play the shake animation.
            if (misc.customDamage) {
                if (ItemDamage != null) {
                    damageEventArgs.UpdateEventArgs(amount, side);
                    ItemDamage.Invoke(this, damageEventArgs);
                }
            } else {
                StartCoroutine(DamageAnimation());
            }
        }
        return false;
    }

    /// <summary>
    /// RemoveAssign must run before removed is set, because IsAssignable turns false once removed
    /// is true. The three flags are passed on unchanged to chunk.RemoveItem.
    /// </summary>
    public void Remove(bool generatePickup = true, bool destroy = true, bool markToSave = true) {
        if (IsAssignable) {
            assignable.RemoveAssign();
        }
        removed = true;
        chunk.RemoveItem(this, generatePickup, destroy, markToSave);
    }

    public void OnGeneratePickup() {
        if (interactable != null) {
            interactable.OnGeneratePickup();
        }
    }
    #endregion

    /// <summary>
    /// Shakes the item for about 0.3 seconds. Each frame adds a random offset of up to 0.03 units,
    /// and the true position is restored after each yield so the offsets never add up.
    /// </summary>
    private IEnumerator DamageAnimation() {
        float time = 0.3f;
        Vector3 truePos = transform.position;
        while (time > 0) {
            time -= Time.deltaTime;
            Vector2 delta = UnityEngine.Random.insideUnitCircle * 0.03f;
            transform.position = transform.position + new Vector3(delta.x, delta.y);
            yield return null;
            transform.position = truePos;
        }
        // Finally snaps to the cell's position in the chunk, with cells 0.5 units apart. For
        // example, cell (3,4) ends up 1.5 units right of and 2 units above the chunk origin.
        transform.position = new Vector3(chunk.transform.position.x + (x * 0.5f), chunk.transform.position.y + (y * 0.5f), chunk.transform.position.z);
    }

    /// <summary>
    /// Waits one frame and then reads the biome once. Each pass works out how many growth stages
    /// the elapsed time covers, replaces the item if at least one stage was passed, and then
    /// sleeps.
    /// </summary>
    private IEnumerator GrowCheck() {
        yield return null;
        BiomeID currentBiome = Region.Instance.GetBiome(chunk, x, y);
        while (true) {
            Misc oldMisc = misc;
            float t = TimeManager.Instance.TimeDifference(timeSpawned);
            float timeToGrow = oldMisc.timeToGrow;
            // Outside a city every stage takes twice as long.
            if (chunk.City == null) {
                timeToGrow *= 2;
            }
            // One pass can advance through several stages. A stage with timeToGrow 0 or less stops
            // growth. Assignable items inside a city grow only while an NPC is assigned.
            while (t >= timeToGrow && timeToGrow > 0 && (!IsAssignable || assignable.NPCData != null || chunk.City == null)) {
                List<ItemToGrow> possibleItemToGrow = new List<ItemToGrow>();
                for (int i = 0; i < oldMisc.itemsToGrow.Count; i++) {
                    // Candidates restricted to the current biome win. Unrestricted (BiomeID.None)
                    // candidates are used only when no biome-specific candidate exists.
                    if (oldMisc.itemsToGrow[i].biomeRestriction == currentBiome) {
                        possibleItemToGrow.Add(oldMisc.itemsToGrow[i]);
                    }
                }
                if (possibleItemToGrow.Count == 0) {
                    for (int i = 0; i < oldMisc.itemsToGrow.Count; i++) {
                        if (oldMisc.itemsToGrow[i].biomeRestriction == BiomeID.None) {
                            possibleItemToGrow.Add(oldMisc.itemsToGrow[i]);
                        }
                    }
                }
                if (possibleItemToGrow.Count > 0) {
                    ItemToGrow randomGrow = Utils.RandomList(possibleItemToGrow);
                    if (chunk.CheckMarkedBlocks(randomGrow.misc.markedBlocks, x, y, randomGrow.misc.flipMarkedBlock && Side != randomGrow.misc.defaultSide, this)) {
                        if (chunk.CheckNeededBlocks(randomGrow.misc.neededBlocks, x, y, randomGrow.misc.flipMarkedBlock && Side != randomGrow.misc.defaultSide) != -1) {
                            // Leftover time carries into the next stage. For example, with base
                            // times 100 and 80 outside a city (200 and 160 after doubling), 450
                            // elapsed passes stage one with 250 left and stage two with 90 left,
                            // then stops at the next stage.
                            t -= timeToGrow;
                            oldMisc = randomGrow.misc;
                            timeToGrow = oldMisc.timeToGrow;
                            if (chunk.City == null) {
                                timeToGrow *= 2;
                            }
                        } else {
                            // Setting t to -1 ends the inner loop when the chosen stage does not
                            // fit its marked or needed blocks.
                            t = -1;
                        }
                    } else {
                        t = -1;
                    }
                } else {
                    t = -1;
                }
            }
            // If the stage changed, the current worker is checked and copied, this item is removed
            // without a pickup, destroy or save, and the grown item is placed, animated and given
            // the same worker. The coroutine ends when this GameObject is destroyed.
            if (oldMisc != misc) {
                EntityManager.NPCData assignedCopy = null;
                if (IsAssignable) {
                    assignable.CheckWorker();
                    assignedCopy = assignable.NPCData;
                }
                Remove(false, false, false);
                WorldItem newItem = chunk.SetItem(x, y, oldMisc, false, side, placedByPlayer, true, true);
                newItem.Grow();
                if (newItem.IsAssignable) {
                    newItem.assignable.Assign(assignedCopy);
                }
                Destroy(gameObject);
            }
            // The integer Random.Range excludes its maximum, so the next check comes after 20 to
            // 39 seconds.
            yield return new WaitForSeconds(UnityEngine.Random.Range(20, 40));
        }
    }

    /// <summary>
    /// Does nothing on objects without an Animator.
    /// </summary>
    public void Grow() {
        if (anim) {
            anim.enabled = true;
            anim.Play("Grow");
        }
    }

    private IEnumerator DisableAnimator(float delay) {
        yield return new WaitForSeconds(delay);
        anim.enabled = false;
    }

    /// <summary>
    /// Swaps this item for newItem in the same cell. A null item, or one whose marked or needed
    /// blocks do not fit, leaves everything unchanged. With destroy false, the old GameObject stays
    /// alive.
    /// </summary>
    public void ChangeItem(Misc newItem, bool destroy = true, bool applyGrowAnimation = false) {
        if (newItem != null) {
            if (chunk.CheckMarkedBlocks(newItem.markedBlocks, x, y, newItem.flipMarkedBlock && Side != newItem.defaultSide, this)) {
                if (chunk.CheckNeededBlocks(newItem.neededBlocks, x, y, newItem.flipMarkedBlock && Side != newItem.defaultSide) != -1) {
                    Remove(false, false, false);
                    WorldItem worldItem = chunk.SetItem(x, y, newItem, false, side, placedByPlayer, true, true);
                    if (applyGrowAnimation) {
                        worldItem.Grow();
                    }
                    if (destroy) {
                        Destroy(gameObject);
                    }
                }
            }
        }
    }
    #endregion

    #region Saving
    /// <summary>
    /// Only updates an existing map entry. If the map has no block at this position, nothing is
    /// written and Saved stays unchanged.
    /// </summary>
    public void SaveInMap() {
        int key = Region.Instance.map.PlanetCoordToMapKey(Region.Instance.GetPlanetPosition(chunk, x, y));
        if (Region.Instance.map.map.TryGetValue(key, out MapBlockData mapBlockData)) {
            using (MemoryStream memoryStream = new MemoryStream()) {
                BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
                SaveToStream(binaryWriter);
                mapBlockData.item = memoryStream.ToArray();
            }
            // Stores the entry back under the same key so the map holds the new item bytes.
            // Clearing Saved marks the map as having unsaved changes.
            Region.Instance.map.map[key] = mapBlockData;
            Region.Instance.map.Saved = false;
        }
    }

    public void SaveInMapChanges() {
        Vector2i chunkPosition = Region.Instance.GetPlanetPosition(chunk, x, y);
        Region.Instance.map.ResaveItem(this, chunkPosition);
    }

    /// <summary>
    /// Record layout: version byte, ushort id, active, allowInteraction, placedByPlayer, an
    /// optional double timeSpawned, x, y and side bytes, an int32 loot count with its entries, then
    /// an int32 count of custom records.
    /// </summary>
    public void SaveToStream(BinaryWriter writer) {
        writer.Write(version);
        writer.Write((ushort)misc.id);
        writer.Write(active);
        writer.Write(allowInteraction);
        writer.Write(placedByPlayer);
        // The readers test the same condition using the item definition's canGrow, so this
        // condition and theirs must stay in step or later fields will be misread.
        if (placedByPlayer && misc.canGrow) {
            writer.Write(timeSpawned);
        }
        writer.Write((byte)x);
        writer.Write((byte)y);
        writer.Write((byte)Side);
        if (itemsToSpawn != null) {
            writer.Write(itemsToSpawn.Count);
            for (int i = 0; i < itemsToSpawn.Count; i++) {
                itemsToSpawn[i].SaveToStream(writer);
            }
        } else {
            writer.Write(0);
        }
        writer.Write(customDatas.Length);
        for (int i = 0; i < customDatas.Length; i++) {
            // The version 4 loader reads a ushort type at the start of each custom record and then
            // the fields for that type.
            customDatas[i].SaveToStream(writer);
        }
    }

    public static WorldItem LoadFromStream(Chunk chunk, BinaryReader reader) {
        // Passing 0,0 keeps the cell position stored in the record.
        return LoadFromStream(chunk, 0, 0, reader);
    }

    /// <summary>
    /// If x or y is 0, use saved position.
    /// </summary>
    public static WorldItem LoadFromStream(Chunk chunk, int x, int y, BinaryReader reader) {
        Misc loadedItem = null;
        int id = 0;
        try {
            byte version = reader.ReadByte();
            id = reader.ReadUInt16();
            loadedItem = ItemDatabase.Instance.GetItem<Misc>(id);
            // An unknown id leaves loadedItem null. Instantiating then throws, the catch below
            // logs the error and returns null, and the reader is left partway through the record.
            WorldItem newWorldItem = Instantiate(loadedItem.prefab);
            newWorldItem.active = reader.ReadBoolean();
            // Records before version 2 have no flag, so interaction defaults to allowed.
            newWorldItem.allowInteraction = version >= 2 ? reader.ReadBoolean() : true;
            newWorldItem.placedByPlayer = reader.ReadBoolean();
            if (newWorldItem.placedByPlayer && newWorldItem.misc.canGrow) {
                newWorldItem.timeSpawned = reader.ReadDouble();
            }
            newWorldItem.chunk = chunk;
            newWorldItem.x = reader.ReadByte();
            newWorldItem.y = reader.ReadByte();
            // The stored bytes are always read first, so an override keeps the stream aligned.
            // Only positive values override, each axis on its own.
            if (x > 0) {
                newWorldItem.x = x;
            }
            if (y > 0) {
                newWorldItem.y = y;
            }
            // Goes through the Side setter, so the stored side takes effect only on items that can
            // turn.
            newWorldItem.Side = (SideDirection)reader.ReadByte();
            if (version < 4) {
                newWorldItem.baseData = reader.ReadBoolean();
            }
            // z adds a per-column stagger to chunk z - 0.1: -0.01*x for even x and +0.01*x for odd
            // x, plus ±0.05 by the parity of the chunk column. For example, x=4 in an even chunk
            // gives z-0.09, and x=3 in an odd chunk gives z-0.12. Negative odd chunk ids give a
            // remainder of -1 and take -0.05.
            newWorldItem.transform.position = new Vector3(chunk.cachedPos.x + (newWorldItem.x * 0.5f), chunk.cachedPos.y + (newWorldItem.y * 0.5f), newWorldItem.chunk.cachedPos.z - 0.1f + ((newWorldItem.x % 2 == 0) ? (newWorldItem.x * -0.01f) : (newWorldItem.x * 0.01f)) + ((chunk.ChunkId.x % 2 == 0) ? 0.05f : -0.05f));
            newWorldItem.SetPosition(chunk, newWorldItem.x, newWorldItem.y);
            // Init runs before custom data is restored, so the components initialised here do not
            // yet see the saved chest or cooker contents.
            newWorldItem.Init();
            if (version >= 4) {
                int count = reader.ReadInt32();
                // A count of 0 leaves itemsToSpawn null, so Start has no loot to roll.
                if (count > 0) {
                    newWorldItem.itemsToSpawn = new List<ItemIdContainer>();
                    for (int i = 0; i < count; i++) {
                        newWorldItem.itemsToSpawn.Add(ItemIdContainer.LoadFromStream(reader));
                    }
                }
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++) {
                    CustomDataType customDataType = (CustomDataType)reader.ReadUInt16();
                    // Records are matched to components by type. When no component matches, each
                    // case still reads the full record and logs a warning, so the following
                    // records stay aligned.
                    ICustomData customData = newWorldItem.GetCustomData(customDataType);
                    switch (customDataType) {
                        case CustomDataType.Chest:
                            if (customData != null) {
                                Chest chest = customData as Chest;
                                // Each slot starts with a presence flag. Slots at or beyond
                                // chest.slots.Length are read and dropped. An existing slot object
                                // is filled in place, and an empty slot gets a new one.
                                int slotCount = reader.ReadByte();
                                for (int slot = 0; slot < slotCount; slot++) {
                                    if (reader.ReadBoolean()) {
                                        Item possibleItem = ItemFactory.LoadFromStream(reader);
                                        ushort quantity = reader.ReadUInt16();
                                        if (slot < chest.slots.Length) {
                                            if (chest.slots[slot] == null) {
                                                chest.slots[slot] = new ItemQuantity(possibleItem, quantity);
                                            } else {
                                                chest.slots[slot].item = possibleItem;
                                                chest.slots[slot].quantity = quantity;
                                            }
                                        }
                                    }
                                }
                                // The chest record ends with permission and then locked, the same
                                // order Door and ItemExit use.
                                chest.permission = reader.ReadBoolean();
                                chest.locked = reader.ReadBoolean();
                            } else {
                                Debug.LogWarning("Chest without custom data");
                                int slotCount = reader.ReadByte();
                                for (int slot = 0; slot < slotCount; slot++) {
                                    if (reader.ReadBoolean()) {
                                        ItemFactory.LoadFromStream(reader);
                                        reader.ReadUInt16();
                                    }
                                }
                                reader.ReadBoolean();
                                reader.ReadBoolean();
                            }
                            break;
                        case CustomDataType.ItemExit:
                            if (customData != null) {
                                (customData as ItemExit).ID = reader.ReadString();
                                (customData as ItemExit).scene = reader.ReadString();
                                (customData as ItemExit).startID = reader.ReadString();
                                (customData as ItemExit).permission = reader.ReadBoolean();
                                (customData as ItemExit).locked = reader.ReadBoolean();
                            } else {
                                Debug.LogWarning("ItemExit without custom data");
                                reader.ReadString();
                                reader.ReadString();
                                reader.ReadString();
                                reader.ReadBoolean();
                                reader.ReadBoolean();
                            }
                            break;
                        case CustomDataType.Door:
                            if (customData != null) {
                                (customData as Door).permission = reader.ReadBoolean();
                                (customData as Door).locked = reader.ReadBoolean();
                            } else {
                                Debug.LogWarning("Door without custom data");
                                reader.ReadBoolean();
                                reader.ReadBoolean();
                            }
                            break;
                        case CustomDataType.AssignSpot:
                            // The value -1 means no NPC. The id is resolved only when the chunk
                            // belongs to a city, and it is consumed in every case, so no skip
                            // branch is needed.
                            int npcId = reader.ReadInt32();
                            if (npcId != -1) {
                                if (customData != null && chunk.City != null) {
                                    (customData as AssignSpot).npcData = chunk.City.GetNPCByID(npcId);
                                }
                            }
                            break;
                        case CustomDataType.Cooker:
                            if (customData != null) {
                                Cooker cooker = customData as Cooker;
                                // A cooker record holds fuel time and cook time, then optional
                                // fuel, input and output stacks, each behind a presence flag.
                                cooker.FuelTime = reader.ReadDouble();
                                cooker.CookTime = reader.ReadDouble();
                                if (reader.ReadBoolean()) {
                                    Item possibleItem = ItemFactory.LoadFromStream(reader);
                                    ushort quantity = reader.ReadUInt16();
                                    if (cooker.fuel == null) {
                                        cooker.fuel = new ItemQuantity(possibleItem, quantity);
                                    } else {
                                        cooker.fuel.item = possibleItem;
                                        cooker.fuel.quantity = quantity;
                                    }
                                }
                                if (reader.ReadBoolean()) {
                                    Item possibleItem = ItemFactory.LoadFromStream(reader);
                                    ushort quantity = reader.ReadUInt16();
                                    if (cooker.toCook == null) {
                                        cooker.toCook = new ItemQuantity(possibleItem, quantity);
                                    } else {
                                        cooker.toCook.item = possibleItem;
                                        cooker.toCook.quantity = quantity;
                                    }
                                }
                                if (reader.ReadBoolean()) {
                                    Item possibleItem = ItemFactory.LoadFromStream(reader);
                                    ushort quantity = reader.ReadUInt16();
                                    if (cooker.cooked == null) {
                                        cooker.cooked = new ItemQuantity(possibleItem, quantity);
                                    } else {
                                        cooker.cooked.item = possibleItem;
                                        cooker.cooked.quantity = quantity;
                                    }
                                }
                                // Timers are recalculated only in the Region scene.
                                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
                                    cooker.RecalculateFuelTime();
                                }
                            } else {
                                Debug.LogWarning("Cooker without custom data");
                                reader.ReadDouble();
                                reader.ReadDouble();
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                            }
                            break;
                        case CustomDataType.Dryer:
                            if (customData != null) {
                                Dryer dryer = customData as Dryer;
                                // A dryer record holds one time value, then optional input and
                                // output stacks.
                                dryer.DryTime = reader.ReadDouble();
                                if (reader.ReadBoolean()) {
                                    Item possibleItem = ItemFactory.LoadFromStream(reader);
                                    ushort quantity = reader.ReadUInt16();
                                    if (dryer.toDry == null) {
                                        dryer.toDry = new ItemQuantity(possibleItem, quantity);
                                    } else {
                                        dryer.toDry.item = possibleItem;
                                        dryer.toDry.quantity = quantity;
                                    }
                                }
                                if (reader.ReadBoolean()) {
                                    Item possibleItem = ItemFactory.LoadFromStream(reader);
                                    ushort quantity = reader.ReadUInt16();
                                    if (dryer.dryed == null) {
                                        dryer.dryed = new ItemQuantity(possibleItem, quantity);
                                    } else {
                                        dryer.dryed.item = possibleItem;
                                        dryer.dryed.quantity = quantity;
                                    }
                                }
                                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
                                    dryer.RecalculateTimes();
                                }
                            } else {
                                Debug.LogWarning("Dryer without custom data");
                                reader.ReadDouble();
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                            }
                            break;
                        case CustomDataType.Heater:
                            if (customData != null) {
                                Heater heater = customData as Heater;
                                // A heater record holds fuel time and an optional fuel stack.
                                heater.FuelTime = reader.ReadDouble();
                                if (reader.ReadBoolean()) {
                                    Item possibleItem = ItemFactory.LoadFromStream(reader);
                                    ushort quantity = reader.ReadUInt16();
                                    if (heater.fuel == null) {
                                        heater.fuel = new ItemQuantity(possibleItem, quantity);
                                    } else {
                                        heater.fuel.item = possibleItem;
                                        heater.fuel.quantity = quantity;
                                    }
                                }
                                if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
                                    heater.RecalculateFuelTime();
                                }
                            } else {
                                Debug.LogWarning("Heater without custom data");
                                reader.ReadDouble();
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                            }
                            break;
                        case CustomDataType.CityFlag:
                            // Both strings are always read. Only the first is used, to find the
                            // city, and the lookup is skipped in the map editor.
                            string cityId = reader.ReadString();
                            reader.ReadString();
                            if (customData != null) {
                                if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor) {
                                    (customData as CityFlag).City = CityManager.Instance.GetCity(cityId);
                                }
                            }
                            break;
                    }
                }
            } else {
                // Legacy records pass the version to each component by position. A true baseData
                // means the record has no custom block at all.
                if (!newWorldItem.baseData) {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++) {
                        newWorldItem.customDatas[i].LoadFromStream(reader, version);
                    }
                }
            }
            return newWorldItem;
        } catch (Exception e) {
            Debug.LogError("Error loading item: " + (loadedItem != null ? loadedItem.itemName : "misc not found.") + " ID: " + id + "  " + e);
            return null;
        }
    }

    /// <summary>
    /// Reads past one record without creating anything. It must mirror LoadFromStream field by
    /// field for every version.
    /// </summary>
    public static void DiscardFromStream(BinaryReader reader) {
        Misc loadedItem = null;
        int id = 0;
        try {
            byte version = reader.ReadByte();
            id = reader.ReadUInt16();
            loadedItem = ItemDatabase.Instance.GetItem<Misc>(id);
            reader.ReadBoolean();
            if (version >= 2) {
                reader.ReadBoolean();
            }
            // The placedByPlayer flag is always read first. The time stamp is skipped only when
            // the database item can also grow.
            if (reader.ReadBoolean() && loadedItem.canGrow) {
                reader.ReadDouble();
            }
            // Skips the x, y and side bytes.
            reader.ReadByte();
            reader.ReadByte();
            reader.ReadByte();
            if (version < 4) {
                reader.ReadBoolean();
            }
            if (version >= 4) {
                int count = reader.ReadInt32();
                if (count > 0) {
                    for (int i = 0; i < count; i++) {
                        ItemIdContainer.LoadFromStream(reader);
                    }
                }
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++) {
                    CustomDataType customDataType = (CustomDataType)reader.ReadUInt16();
                    // Each case consumes the same bytes as the matching no-component branch in
                    // LoadFromStream.
                    switch (customDataType) {
                        case CustomDataType.Chest:
                            int slotCount = reader.ReadByte();
                            for (int slot = 0; slot < slotCount; slot++) {
                                if (reader.ReadBoolean()) {
                                    ItemFactory.LoadFromStream(reader);
                                    reader.ReadUInt16();
                                }
                            }
                            reader.ReadBoolean();
                            reader.ReadBoolean();
                            break;
                        case CustomDataType.ItemExit:
                            reader.ReadString();
                            reader.ReadString();
                            reader.ReadString();
                            reader.ReadBoolean();
                            reader.ReadBoolean();
                            break;
                        case CustomDataType.Door:
                            reader.ReadBoolean();
                            reader.ReadBoolean();
                            break;
                        case CustomDataType.AssignSpot:
                            reader.ReadInt32();
                            break;
                        case CustomDataType.Cooker:
                            reader.ReadDouble();
                            reader.ReadDouble();
                            if (reader.ReadBoolean()) {
                                ItemFactory.LoadFromStream(reader);
                                reader.ReadUInt16();
                            }
                            if (reader.ReadBoolean()) {
                                ItemFactory.LoadFromStream(reader);
                                reader.ReadUInt16();
                            }
                            if (reader.ReadBoolean()) {
                                ItemFactory.LoadFromStream(reader);
                                reader.ReadUInt16();
                            }
                            break;
                        case CustomDataType.Dryer:
                            reader.ReadDouble();
                            if (reader.ReadBoolean()) {
                                ItemFactory.LoadFromStream(reader);
                                reader.ReadUInt16();
                            }
                            if (reader.ReadBoolean()) {
                                ItemFactory.LoadFromStream(reader);
                                reader.ReadUInt16();
                            }
                            break;
                        case CustomDataType.Heater:
                            reader.ReadDouble();
                            if (reader.ReadBoolean()) {
                                ItemFactory.LoadFromStream(reader);
                                reader.ReadUInt16();
                            }
                            break;
                        case CustomDataType.CityFlag:
                            reader.ReadString();
                            reader.ReadString();
                            break;
                    }
                }
            }
        } catch (Exception e) {
            Debug.LogError("Error discarding item: " + (loadedItem != null ? loadedItem.itemName : "misc not found.") + " ID: " + id + "  " + e);
        }
    }
    #endregion

    #region CustomData
    private ICustomData GetCustomData(CustomDataType type) {
        // Returns the first component with the given type, or null if none matches. Version 4
        // loading relies on this lookup.
        for (int i = 0; i < customDatas.Length; i++) {
            if (customDatas[i].DataType == type) {
                return customDatas[i];
            }
        }
        return null;
    }
    #endregion

    #region FlammableData
    /// <summary>
    /// Items without a flammable component ignore fire.
    /// </summary>
    public void SetFire() {
        if (flammable != null) {
            flammable.SetFire();
        }
    }
    #endregion
}
