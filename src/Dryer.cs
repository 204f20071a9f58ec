/*
 * Runs a drying rack that turns the items in toDry into each item's onDryItem, one per DryTime
 * period. It uses no fuel and stays active until switched off. DryTime is an absolute TimeManager
 * time, 0 when idle; KeepDrying waits for it, moves one item into dryed and schedules the next.
 * RecalculateTimes replays the time spent unloaded in one step. The container calls accept
 * nothing, and interaction only opens or closes the DryerWindow, which is refreshed after each
 * finished item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Spine.Unity;

public class Dryer : MonoBehaviour, IInteractable, ICustomData, ICustomActivation, IContainer, MapEditor.IInspectable
{
    [HideInInspector]
    public ItemQuantity toDry;
    [HideInInspector]
    public ItemQuantity dryed;
    public bool haveSpineAnimation;
    SkeletonAnimation skeleton;
    public SFX turnOn, turnOff;

    /// <summary>
    /// Divisor on each item's dryTime: at 2, items dry in half the time.
    /// </summary>
    public float drySpeed = 1;
    [HideInInspector]
    public WorldItem worldItem;
    [HideInInspector]
    public DryerWindow dryerWindow;

    /// <summary>
    /// Handle kept so ToDryChanged can stop the drying loop on its own.
    /// </summary>
    IEnumerator dryCoroutine;

    public CustomDataType DataType => CustomDataType.Dryer;
    /// <summary>
    /// Absolute time at which the current item finishes. A value of 0 stops KeepDrying.
    /// </summary>
    public double DryTime { get;  set; }

    const string l_closedAnim = "closed";
    const string l_closeAnim = "close";
    const string l_openAnim = "open";

    public bool Active { get => worldItem.active; }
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
    /// Stores the world item that most members read, and shows the closed pose when a Spine
    /// skeleton is used.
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

    public void InteractAction()
    {
        if (dryerWindow)
        {
            dryerWindow.Close();
            return;
        }

        OpenWindow();
    }
    /// <summary>
    /// An entity interaction has no effect on the dryer.
    /// </summary>
    public void InteractAction(EntityManager.Entity entity)
    {
    }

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

        MenuManager.Instance.OpenDryer(this);
    }

    /// <summary>
    /// Needs nothing to start. With markToSave the current item gets a fresh DryTime. Without it,
    /// the saved DryTime is kept and only the loop restarts.
    /// </summary>
    public bool Activate(bool markToSave)
    {
        if (markToSave)
        {
            worldItem.Enable(true);
        }
        else
        {
            worldItem.Enable(false);
        }

        StopAllCoroutines();

        if (toDry != null && toDry.item != null)
        {
            if (markToSave)
                DryTime = TimeManager.Instance.CurrentTime + toDry.item.dryTime / drySpeed;
            dryCoroutine = KeepDrying();
            StartCoroutine(dryCoroutine);
        }

        return worldItem.active;
    }
    /// <summary>
    /// Clearing DryTime and stopping the coroutines ends drying. Items left in toDry stay there.
    /// </summary>
    public void Deactivate(bool markToSave)
    {
        worldItem.Disable(true);

        DryTime = 0;

        StopAllCoroutines();
    }


    /// <summary>
    /// One item dries per period. A finished item waits while the dryed slot holds a different
    /// item or a full stack, rechecked every second.
    /// </summary>
    IEnumerator KeepDrying()
    {
        while (DryTime != 0 && toDry != null && toDry.item != null)
        {
            yield return new WaitForSeconds((float)(DryTime - TimeManager.Instance.CurrentTime));

            while (dryed != null && dryed.item != null && (dryed.item != toDry.item.onDryItem || dryed.quantity >= dryed.item.stack))
            {
                yield return new WaitForSeconds(1);
            }
            // A null output slot is created, an empty one takes the dried item, and a matching one
            // grows by one. The next item then gets a full period counted from now.
            toDry.quantity -= 1;

            if (dryed == null)
                dryed = new ItemQuantity(toDry.item.onDryItem, 1);
            else if (dryed.item == null)
            {
                dryed.item = toDry.item.onDryItem;
                dryed.quantity = 1;
            }
            else
                dryed.quantity += 1;
            if (toDry.quantity > 0)
                DryTime = TimeManager.Instance.CurrentTime + toDry.item.dryTime / drySpeed;
            else
                toDry.item = null;

            if (dryerWindow)
            {
                dryerWindow.GetDryedSlotFromDryer();
                dryerWindow.GetToDrySlotFromDryer();
            }
        }
        DryTime = 0;
    }

    /// <summary>
    /// Stops the loop, lets the window write its slot into toDry, then restarts. A new item on an
    /// active dryer gets a fresh DryTime, the same item keeps its DryTime so progress carries over,
    /// and an empty slot stops drying.
    /// </summary>
    public void ToDryChanged()
    {
        if (dryCoroutine != null)
        {
            StopCoroutine(dryCoroutine);
        }
         
        // Snapshot taken before the window writes into the slot, used to tell a new item from more
        // of the same one.
        ItemQuantity saveToDry = new ItemQuantity(toDry.item, toDry.quantity);

        if (dryerWindow)
            dryerWindow.SetToDrySlotToDryer();

        if (Active && toDry != null && toDry.item != null && toDry.quantity > 0 && toDry.item != saveToDry.item)
        {
            DryTime = TimeManager.Instance.CurrentTime + toDry.item.dryTime;
            dryCoroutine = KeepDrying();
            StartCoroutine(dryCoroutine);
        }
        else if (toDry.quantity == 0 || toDry == null || toDry.item == null)
        {
            DryTime = 0;
            toDry.item = null;
        }
        else
        {
            dryCoroutine = KeepDrying();
            StartCoroutine(dryCoroutine);
        }
    }

    /// <summary>
    /// Replays the time passed since DryTime for an active dryer whose output slot is empty or
    /// holds the matching item, then restarts the loop if input remains. A full or mismatched
    /// output slot skips the catch-up.
    /// </summary>
    public void RecalculateTimes()
    {
        StopAllCoroutines();

        if (Active)
        {
            double currentTime = TimeManager.Instance.CurrentTime;

            //to Dry
            if (toDry != null && toDry.item != null)
            {
                if (dryed == null || dryed.item == null || dryed.item == toDry.item.onDryItem)
                {
                    float singleDryTime = toDry.item.dryTime / drySpeed;
                    float timeLookUp = (float)(currentTime - DryTime);

                    // Counts items finished by now, the first at DryTime. Example: 25 units past DryTime
                    // with 10 per item gives 3, and the 5 left over count as progress.
                    int driedQuantity = Mathf.FloorToInt(timeLookUp / singleDryTime) + 1;
                    // A negative count means the first item is not done yet. The count is then
                    // capped by the input and by the room left in the output stack.
                    if (driedQuantity < 0)
                        driedQuantity = 0;
                    if (driedQuantity > toDry.quantity)
                        driedQuantity = toDry.quantity;

                    if (dryed != null && dryed.item != null && dryed.item == toDry.item.onDryItem)
                    {
                        if (dryed.item.stack - dryed.quantity < driedQuantity)
                            driedQuantity = dryed.item.stack - dryed.quantity;
                        dryed.quantity += driedQuantity;
                    }
                    else if (dryed == null && driedQuantity > 0)
                    {
                        dryed = new ItemQuantity(toDry.item.onDryItem, driedQuantity);
                    }
                    else if (driedQuantity > 0)
                    {
                        dryed.item = toDry.item.onDryItem;
                        dryed.quantity = driedQuantity;
                    }

                    toDry.quantity -= driedQuantity;
                    // Leftover progress carries into the next DryTime. With DryTime 100, now 125,
                    // 10 per item and 3 dried, 5 is left over, so DryTime becomes 125 + 10 - 5 =
                    // 130. If nothing is done yet, as with DryTime 130 at now 125, the count is 0
                    // and DryTime stays 130.
                    if (toDry.quantity == 0)
                    {
                        toDry.item = null;
                        DryTime = 0;
                    }
                    else
                        DryTime = currentTime + singleDryTime - (timeLookUp - (driedQuantity - 1) * singleDryTime);
                }
            }


            //keep it timing
            if (toDry.item)
            {
                dryCoroutine = KeepDrying();
                StartCoroutine(dryCoroutine);
            }
        }
    }
    /// <summary>
    /// Returns true after switching off, otherwise Activate's result.
    /// </summary>
    public bool ToggleActive()
    {
        if (worldItem.active)
        {
            Deactivate(true);
            return true;
        }
        else
            return Activate(true);
    }


    /// <summary>
    /// The dryer takes no items through the container calls: AddItem and RemoveItem return false
    /// and ClearContainer does nothing.
    /// </summary>
    public bool AddItem(Item item, int quantity = 1)
    {
        return false;
    }
    public bool RemoveItem(Item item, int quantity = 1)
    {
        return false;
    }
    public void ClearContainer()
    {
    }

    /// <summary>
    /// Drops the input and output stacks as pickups at the dryer's cell, with up to 0.3 of random x
    /// jitter and no tilt.
    /// </summary>
    public void OnGeneratePickup()
    {
        Vector3 chunkPos = worldItem.chunk.cachedPos;

        if (toDry != null && toDry.item != null)
        {
            Pickup pickup = Instantiate(GameManager.Instance.pickup,
                new Vector3(chunkPos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f),
                chunkPos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);

            pickup.Item = toDry.item;
            pickup.Quantity = toDry.quantity;
        }
        if (dryed != null && dryed.item != null)
        {
            Pickup pickup = Instantiate(GameManager.Instance.pickup,
                new Vector3(chunkPos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f),
                chunkPos.y + worldItem.y * 0.5f + 0.25f, 0), Quaternion.identity);

            pickup.Item = dryed.item;
            pickup.Quantity = dryed.quantity;
        }
    }

    /// <summary>
    /// Layout: a type tag and DryTime, then for toDry and dryed a presence flag, the item data and
    /// a ushort count, which must fit 0 to 65535.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((ushort)DataType);

        writer.Write(DryTime);

        if (toDry == null || toDry.item == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            toDry.item.SaveToStream(writer);
            writer.Write((ushort)toDry.quantity);
        }

        if (dryed == null || dryed.item == null)
        {
            writer.Write(false);
        }
        else
        {
            writer.Write(true);
            dryed.item.SaveToStream(writer);
            writer.Write((ushort)dryed.quantity);
        }
    }
    public void LoadFromStream(BinaryReader reader, byte version)
    {

    }

    /// <summary>
    /// Plays the close animation, records the slots outside the map editor, and drops the window so
    /// the next interaction opens a new one.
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

        dryerWindow = null;
    }

    /// <summary>
    /// Map editor title, and the allowInteraction field the editor can change.
    /// </summary>
    public string Title => worldItem.misc.name;
    public void DrawInspector(MapEditor.Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
}
