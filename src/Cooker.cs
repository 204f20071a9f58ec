/*
 * Runs a fuel-burning station with three slots: fuel, an item to cook, and the cooked output.
 * Activation burns one fuel unit and sets FuelTime and CookTime as absolute TimeManager times. The
 * KeepBurning and KeepCooking coroutines wait until those times, then burn the next unit or move
 * one item from toCook to cooked, and KeepBurning calls Deactivate once fuel runs out. When the
 * cooker is loaded back into a region, RecalculateFuelTime replays the elapsed time in one step.
 * An open CookerWindow is told to refresh after each change, and Closed saves the state and drops
 * the window reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Spine.Unity;

public class Cooker : MonoBehaviour, IInteractable, ICustomData, ICustomActivation, IContainer, MapEditor.IInspectable
{
    /// <summary>
    /// Fuel stack. AddItem, RemoveItem and ClearContainer act on this slot only, and each burnt
    /// unit takes one from it.
    /// </summary>
    [HideInInspector]
    public ItemQuantity fuel;
    /// <summary>
    /// Input stack. Its item is read as Consumable for its cookTime and itemOnCook.
    /// </summary>
    [HideInInspector]
    public ItemQuantity toCook;
    /// <summary>
    /// Output stack. It grows by one per finished item, up to the item's stack size.
    /// </summary>
    [HideInInspector]
    public ItemQuantity cooked;
    public bool haveSpineAnimation;
    SkeletonAnimation skeleton;
    public SFX turnOn, turnOff;

    /// <summary>
    /// Divisors on the fuel's burn time and the item's cook time. At 2, each fuel unit lasts half
    /// as long and each item cooks in half the time.
    /// </summary>
    public float burnSpeed = 1, cookSpeed = 1;
    [HideInInspector]
    public WorldItem worldItem;
    [HideInInspector]
    public CookerWindow cookerWindow;

    /// <summary>
    /// Handle kept so ToCookChanged can stop only the cooking loop while the burn loop keeps
    /// running.
    /// </summary>
    IEnumerator cookCoroutine;

    public CustomDataType DataType => CustomDataType.Cooker;
    /// <summary>
    /// Absolute TimeManager time at which the fuel unit now burning runs out.
    /// </summary>
    public double FuelTime { get; set; } 
    /// <summary>
    /// Absolute time at which the current item finishes. A value of 0 means nothing is cooking, and
    /// it also ends KeepCooking.
    /// </summary>
    public double CookTime { get; set; }
    
    const string l_closedAnim = "closed";
    const string l_closeAnim = "close";
    const string l_openAnim = "open";
    public bool Active { get { return worldItem.active; } }
    /// <summary>
    /// Interaction is offered only while no menu tab is open.
    /// </summary>
    public bool HaveInteraction { get { return worldItem.AllowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None; } }

    const string l_interact = "ui.Interact";
    public string InteractName
    {
        get
        {
            return LanguageManager.Instance.GetString(l_interact);
        }
    }

    /// <summary>
    /// Must run before the other members, since most of them read worldItem. The skeleton is looked
    /// up only when haveSpineAnimation is set.
    /// </summary>
    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;

        if (haveSpineAnimation)
        {
            skeleton = GetComponentInChildren<SkeletonAnimation>();
            skeleton.state.SetAnimation(0, l_closedAnim, false);
        }
    }

    /// <summary>
    /// A second interaction closes the open window instead of opening another.
    /// </summary>
    public void InteractAction()
    {
        if(cookerWindow)
        {
            cookerWindow.Close();
            return;
        }

        OpenWindow();
    }
    /// <summary>
    /// The entity overload switches the cooker on or off instead of opening the window.
    /// </summary>
    public void InteractAction(EntityManager.Entity entity)
    {
        ToggleActive();
    }

    /// <summary>
    /// Plays the open animation and the turnOn sound, then lets MenuManager show the cooker window.
    /// </summary>
    void OpenWindow()
    {
        if (haveSpineAnimation)
        {
            skeleton.state.SetAnimation(0, l_openAnim, false);
        }

        if (turnOn)
        {
            AudioManager.Instance.SpawnAndPlay(turnOn, transform);
        }

        MenuManager.Instance.OpenCooker(this);
    }

    /// <summary>
    /// With markToSave the cooker is being started now: it needs a fuel item, burns one unit and
    /// sets a fresh CookTime. Without it, the saved FuelTime and CookTime are kept and only the
    /// loops are restarted.
    /// </summary>
    public bool Activate(bool markToSave)
    {
        if(markToSave)
        {
            if(!HaveFuel())
                return false;
            ConsumeFuel();
        }
        else
        {
            worldItem.Enable(false);
        }

        // Stops any leftover loops so a second Activate does not run two burn loops at once.
        StopAllCoroutines();
        StartCoroutine(KeepBurning());

        if (toCook != null && toCook.item != null)
        {
            if (markToSave)
                CookTime = TimeManager.Instance.CurrentTime + (toCook.item as Consumable).cookTime / cookSpeed;
            cookCoroutine = KeepCooking();
            StartCoroutine(cookCoroutine);
        }

        // The caller gets worldItem.active as the outcome of the start.
        return worldItem.active;
    }
    /// <summary>
    /// Zeroing both timers here is what ends the loops, since the burn loop runs only while FuelTime
    /// is ahead of the current time and the cook loop only while CookTime is not 0.
    /// </summary>
    public void Deactivate(bool markToSave)
    {
        worldItem.Disable(true);

        FuelTime = 0;
        CookTime = 0;

        StopAllCoroutines();

        if(cookerWindow)
            cookerWindow.UpdateButton();
    }

    /// <summary>
    /// Checks only for an item in the slot, not its quantity.
    /// </summary>
    public bool HaveFuel()
    {
        if (fuel != null && fuel.item)
            return true;
        return false;
    }
    /// <summary>
    /// Burns one unit and moves FuelTime to now plus that unit's time; an IFuel FuelTime of 30 at
    /// burnSpeed 2 gives 15. With the slot empty, FuelTime becomes the current time, so KeepBurning
    /// ends on its next check.
    /// </summary>
    public void ConsumeFuel()
    {
        float nextFuelTime = 0;
        if (fuel != null && fuel.item && fuel.quantity > 0)
        {
            nextFuelTime = (fuel.item as IFuel).FuelTime / burnSpeed;

            fuel.quantity -= 1;
            if (fuel.quantity == 0)
            {
                // Clearing the item as well as the count makes HaveFuel report false.
                fuel.item = null;
            }
        }

        worldItem.Enable(true);

        FuelTime = TimeManager.Instance.CurrentTime + nextFuelTime;

        if (cookerWindow)
            cookerWindow.GetFuelSlotFromCooker();
    }
    /// <summary>
    /// Burn time still held in the fuel slot, not counting the unit already burning. For example, 4
    /// units of 30 at burnSpeed 2 give 60.
    /// </summary>
    public float CalculateFuelTime()
    {
        float fuelTime = 0;
        if (fuel != null && fuel.item)
        {
            fuelTime = (fuel.item as IFuel).FuelTime * fuel.quantity / burnSpeed;
        }

        return fuelTime;
    }


    /// <summary>
    /// Sleeps until the current unit runs out, then burns the next one. When none is left, FuelTime
    /// stays in the past, the loop exits, and Deactivate stops every coroutine, including this one
    /// and the cook loop.
    /// </summary>
    IEnumerator KeepBurning()
    {
        while (FuelTime > TimeManager.Instance.CurrentTime)
        {
            yield return new WaitForSeconds((float)(FuelTime - TimeManager.Instance.CurrentTime));
            if (fuel != null && fuel.quantity > 0)
                ConsumeFuel();
        }
        Deactivate(true);
    }

    /// <summary>
    /// Cooks one item for each cook period. The finished item is held back while the cooked slot
    /// contains a different item or a full stack, and it is rechecked every second until that slot is emptied or
    /// matches.
    /// </summary>
    IEnumerator KeepCooking()
    {
        while (CookTime != 0 && toCook != null && toCook.item != null)
        {
            yield return new WaitForSeconds((float)(CookTime - TimeManager.Instance.CurrentTime));
            
            while (cooked != null && cooked.item != null && (cooked.item != (toCook.item as Consumable).itemOnCook || cooked.quantity >= cooked.item.stack))
            {
                yield return new WaitForSeconds(1);
            }
            toCook.quantity -= 1;

            // A null output slot is created, an empty one takes the cooked item, and a matching
            // one grows by one.
            if (cooked == null)
                cooked = new ItemQuantity((toCook.item as Consumable).itemOnCook, 1);
            else if (cooked.item == null)
            {
                cooked.item = (toCook.item as Consumable).itemOnCook;
                cooked.quantity = 1;
            }
            else
                cooked.quantity += 1;
            // The next item gets a full cook period counted from now. When the input is used up,
            // its item is cleared, which ends the loop and resets CookTime to 0.
            if (toCook.quantity > 0)
                CookTime = TimeManager.Instance.CurrentTime + (toCook.item as Consumable).cookTime / cookSpeed;
            else
                toCook.item = null;

            // The window copies the slots back from the cooker so its display follows the loop.
            if (cookerWindow)
            {
                cookerWindow.GetCookedSlotFromCooker();
                cookerWindow.GetToCookSlotFromCooker();
            }
        } 
        CookTime = 0;
    }

    /// <summary>
    /// Called when the input slot is edited through the window. It stops the cook loop, lets the
    /// window write its slot into toCook, then restarts cooking. A new item on an active cooker
    /// gets a fresh CookTime, while the same item keeps the old CookTime so progress carries over.
    /// </summary>
    public void ToCookChanged()
    {
        if (cookCoroutine != null)
        {
            StopCoroutine(cookCoroutine);
        }

        // Snapshot taken before the window writes into the slot, used to tell a new item from more
        // of the same one.
        ItemQuantity saveToCook = new ItemQuantity(toCook.item, toCook.quantity);

        if (cookerWindow)
            cookerWindow.SetToCookSlotToCooker();

        if (Active && toCook != null && toCook.item != null && toCook.quantity > 0 && toCook.item != saveToCook.item)
        {
            CookTime = TimeManager.Instance.CurrentTime + (toCook.item as Consumable).cookTime;
            cookCoroutine = KeepCooking();
            StartCoroutine(cookCoroutine);
        }
        else if(toCook.quantity == 0 || toCook == null || toCook.item == null)
        {
            CookTime = 0;
            toCook.item = null;
        }
        else
        {
            // Same item, or an inactive cooker: resume with the existing CookTime. At 0, as
            // Deactivate leaves it, the loop ends at once.
            cookCoroutine = KeepCooking();
            StartCoroutine(cookCoroutine);
        }
    }
    /// <summary>
    /// For Cooker that was in region and the region is unloaded
    /// </summary>
    public void RecalculateFuelTime()
    {
        // Replays the time the cooker spent unloaded in one pass. It counts the fuel units that
        // would have burned and the items cooked before the fuel ran out, then restarts the loops
        // from the updated times.
        StopAllCoroutines();

        if (Active)
        {
            double currentTime = TimeManager.Instance.CurrentTime;

            // Calculate everything that can be cooked
            float timeLookUp = (float)(currentTime - FuelTime);

            //fuel
            float singleFuelTime;
            // Fuel units needed to cover the gap: with 10 per unit and 25 past FuelTime,
            // CeilToInt(2.5) gives 3. While the current unit still burns, the gap is negative and
            // the whole stock is taken, which counts as enough fuel below.
            int hitFuelQuantity = 0;
            if (fuel != null && fuel.item != null)
            {
                singleFuelTime = (fuel.item as IFuel).FuelTime / burnSpeed;

                if (timeLookUp >= 0)
                    hitFuelQuantity = Mathf.CeilToInt(timeLookUp / singleFuelTime);
                else
                    hitFuelQuantity = fuel.quantity;
            }
            else
                singleFuelTime = hitFuelQuantity = 0;

            //to cook
            if (toCook != null && toCook.item != null)
            {
                if (cooked == null || cooked.item == null || cooked.item == (toCook.item as Consumable).itemOnCook)
                {
                    // Time at which burning stopped. It is now if the stock covered the gap,
                    // otherwise FuelTime plus what the remaining units add, and FuelTime itself
                    // when there is no fuel item.
                    double tillFuelExpireTime;
                    if (fuel != null && fuel.item != null)
                    {
                        if (fuel.quantity >= hitFuelQuantity)
                            tillFuelExpireTime = currentTime;
                        else
                            tillFuelExpireTime = FuelTime + fuel.quantity * singleFuelTime;
                    }
                    else
                        tillFuelExpireTime = FuelTime;


                    float singleCookTime = (toCook.item as Consumable).cookTime / cookSpeed;
                    // Items finished by that time, the first at CookTime. CookTime 100, stop time
                    // 125 and 10 per item give FloorToInt(2.5) + 1 = 3, done at 100, 110 and 120.
                    // The count is then capped by the input and by room left in the output stack.
                    int cookedQuantity = Mathf.FloorToInt((float)(tillFuelExpireTime - CookTime) / singleCookTime) + 1;
                    if (cookedQuantity < 0)
                        cookedQuantity = 0;
                    if (cookedQuantity > toCook.quantity)
                        cookedQuantity = toCook.quantity;

                    if (cooked != null && cooked.item != null && cooked.item == (toCook.item as Consumable).itemOnCook)
                    {
                        if (cooked.item.stack - cooked.quantity < cookedQuantity)
                            cookedQuantity = cooked.item.stack - cooked.quantity;
                        cooked.quantity += cookedQuantity;
                    }
                    else if (cooked == null && cookedQuantity > 0)
                    {
                        cooked = new ItemQuantity((toCook.item as Consumable).itemOnCook, cookedQuantity);
                    }
                    else if (cookedQuantity > 0)
                    {
                        cooked.item = (toCook.item as Consumable).itemOnCook;
                        cooked.quantity = cookedQuantity;
                    }

                    // CookTime moves by whole periods so the next finish keeps the same schedule:
                    // 100 plus 3 × 10 gives 130.
                    toCook.quantity -= cookedQuantity;
                    if (toCook.quantity == 0)
                    {
                        toCook.item = null;
                        CookTime = 0;
                    }
                    else
                        CookTime += cookedQuantity * singleCookTime;
                }
            }

            //update done actions
            if (FuelTime < currentTime)
            {
                if (fuel == null || fuel.item == null)
                {
                    Deactivate(true);
                    return;
                }
                else if (fuel.quantity < hitFuelQuantity)
                {
                    // The stock ran out before now, so the slot is cleared and the cooker is
                    // switched off.
                    fuel.item = null;
                    fuel.quantity = 0;

                    Deactivate(true);
                    return;
                }
                else
                {
                    // With enough fuel, FuelTime moves by the units burned: FuelTime 100 with 3
                    // units of 10 gives 130, still ahead of a current time of 125.
                    FuelTime += singleFuelTime * hitFuelQuantity;
                    fuel.quantity -= hitFuelQuantity;
                    if (fuel.quantity == 0)
                    {
                        fuel.item = null;
                    }
                }
            }

            //keep it timing
            StartCoroutine(KeepBurning());
            // Restarts cooking only if input remains after the catch-up.
            if (toCook.item)
            {
                cookCoroutine = KeepCooking();
                StartCoroutine(cookCoroutine);
            }
        }
    }
    /// <summary>
    /// Returns true after switching off, and Activate's result after switching on, which is false
    /// when there is no fuel.
    /// </summary>
    public bool ToggleActive()
    {
        if(worldItem.active)
        {
            Deactivate(true);
            return true;
        }
        else
            return Activate(true);
    }

    /// <summary>
    /// Accepts into the fuel slot only. An empty slot takes the stack as given. The same item id
    /// stacks up to item.stack, and overflow fills the slot and returns false: 18 + 5 with stack 20
    /// gives 20. Any other item returns false.
    /// </summary>
    public bool AddItem(Item item, int quantity = 1)
    {
        if(fuel == null || fuel.item == null)
        {
            fuel = new ItemQuantity(item, quantity);
            return true;
        }
        else if (fuel.item.id == item.id)
        {
            if(fuel.quantity + quantity > item.stack)
            {
                fuel.quantity = item.stack;
                return false;
            }
            else
            {
                fuel.quantity += quantity;
            }
            return true;
        }

        return false;
    }
    /// <summary>
    /// Removing as many as the slot holds, or more, clears the whole slot and still returns true.
    /// </summary>
    public bool RemoveItem(Item item, int quantity = 1)
    {
        if (fuel != null && fuel.item != null && fuel.item.id == item.id)
        {
            if (fuel.quantity > quantity)
            {
                fuel.quantity -= quantity;
            }
            else
            {
                fuel = null;
            }
            return true;
        }

        return false;
    }
    public void ClearContainer()
    {
        if(fuel != null)
            fuel = null;
    }

    /// <summary>
    /// Drops each non-empty slot as a pickup at the cooker's cell: the chunk position plus tile
    /// coordinates times 0.5, offset by 0.25 to the cell's middle. Each pickup gets up to 0.3 of
    /// random x jitter and a random tilt.
    /// </summary>
    public void OnGeneratePickup()
    {
        Vector3 chunkPos = worldItem.chunk.cachedPos;

        if (fuel != null && fuel.item != null)
        {
            Pickup pickup = Instantiate(GameManager.Instance.pickup,
                new Vector3(chunkPos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f),
                chunkPos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);
            pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));

            pickup.Item = fuel.item;
            pickup.Quantity = fuel.quantity;
        }
        if (toCook != null && toCook.item != null)
        {
            Pickup pickup = Instantiate(GameManager.Instance.pickup,
                new Vector3(chunkPos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f),
                chunkPos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);
            pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));

            pickup.Item = toCook.item;
            pickup.Quantity = toCook.quantity;
        }
        if (cooked != null && cooked.item != null)
        {
            Pickup pickup = Instantiate(GameManager.Instance.pickup,
                new Vector3(chunkPos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f),
                chunkPos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);
            pickup.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));

            pickup.Item = cooked.item;
            pickup.Quantity = cooked.quantity;
        }
    }

    /// <summary>
    /// Layout: a type tag, FuelTime and CookTime, then for each of fuel, toCook and cooked a
    /// presence flag, the item data and a ushort count. Counts must fit 0 to 65535.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((ushort)DataType);

        writer.Write(FuelTime);
        writer.Write(CookTime);

        if (fuel == null || fuel.item == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            fuel.item.SaveToStream(writer);
            writer.Write((ushort)fuel.quantity);
        }

        if (toCook == null || toCook.item == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            toCook.item.SaveToStream(writer);
            writer.Write((ushort)toCook.quantity);
        }

        if (cooked == null || cooked.item == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            cooked.item.SaveToStream(writer);
            writer.Write((ushort)cooked.quantity);
        }
    }
    /// <summary>
    /// Reads the same layout starting at FuelTime, not at the type tag that SaveToStream writes
    /// first. A slot marked absent leaves the current slot as it is.
    /// </summary>
    public void LoadFromStream(BinaryReader reader, byte version)
    {
        FuelTime = reader.ReadDouble();
        CookTime = reader.ReadDouble();

        if (reader.ReadBoolean())
        {
            Item item = ItemFactory.LoadFromStream(reader);
            ushort quantity = reader.ReadUInt16();

            if(fuel == null)
                fuel = new ItemQuantity(item, quantity);
            else
            {
                fuel.item = item;
                fuel.quantity = quantity;
            }
        }
        if (reader.ReadBoolean())
        {
            Item item = ItemFactory.LoadFromStream(reader);
            ushort quantity = reader.ReadUInt16();

            if (toCook == null)
                toCook = new ItemQuantity(item, quantity);
            else
            {
                toCook.item = item;
                toCook.quantity = quantity;
            }
        }
        if (reader.ReadBoolean())
        {
            Item item = ItemFactory.LoadFromStream(reader);
            ushort quantity = reader.ReadUInt16();

            if (cooked == null)
                cooked = new ItemQuantity(item, quantity);
            else
            {
                cooked.item = item;
                cooked.quantity = quantity;
            }
        }

        //it has been in chunks so it just use when loading from file
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            RecalculateFuelTime();
        }
    }

    /// <summary>
    /// Called when the window closes. It plays the close animation, records the slot changes
    /// outside the map editor, and drops the window reference so the next interaction opens a new
    /// window.
    /// </summary>
    public void Closed()
    {
        if (haveSpineAnimation)
        {
            skeleton.state.SetAnimation(0, l_closeAnim, false);
        }

        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor)
        {
            if (Region.Instance.map != null)
                worldItem.SaveInMapChanges();
            else
                worldItem.chunk.MarkToSave();
        }

        cookerWindow = null;
    }

    /// <summary>
    /// Title and DrawInspector let the map editor show and edit the allowInteraction flag.
    /// </summary>
    public string Title => worldItem.misc.name;
    public void DrawInspector(MapEditor.Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
}
