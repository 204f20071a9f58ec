/*
 * Fuel-burning world object whose fire is driven by absolute time. Lighting burns one fuel unit
 * and sets FuelTime to the moment it runs out; KeepBurning sleeps until then and burns the next
 * unit or puts the fire out. Fuel and FuelTime are saved to a stream, and loading in a region
 * scene charges for units burned meanwhile. HeaterWindow edits the fuel while linked through
 * heaterWindow.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Spine.Unity;
using MapEditor;

public class Heater : MonoBehaviour, IInteractable, ICustomData, ICustomActivation, IContainer, IInspectable {

    public bool haveSpineAnimation;
    public float burnSpeed = 1;
    public SFX turnOn;
    public SFX turnOff;

    [HideInInspector]
    public ItemQuantity fuel;
    [HideInInspector]
    public WorldItem worldItem;
    [HideInInspector]
    public HeaterWindow heaterWindow;

    private SkeletonAnimation skeleton;
    private const string l_closedAnim = "closed";
    private const string l_closeAnim = "close";
    private const string l_openAnim = "open";
    private const string l_interact = "ui.Interact";

    #region ICustomData implementation

    public CustomDataType DataType
    {
        get { return CustomDataType.Heater; }
    }

    /// <summary>
    /// Absolute time at which the burning unit runs out; Deactivate resets it to 0.
    /// </summary>
    public double FuelTime {
        get; set;
    }

    public bool Active {
        get {
            return worldItem.active;
        }
    }

    /// <summary>
    /// Sets worldItem, which most members read, and shows the closed Spine animation when enabled.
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

    #endregion

    #region IInteractable implementation

    public bool HaveInteraction
    {
        get {
            return worldItem.AllowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None;
        }
    }

    public string InteractName
    {
        get {
            return LanguageManager.Instance.GetString(l_interact);
        }
    }

    /// <summary>
    /// A second interaction while the window is open closes it instead of opening another.
    /// </summary>
    public void InteractAction()
    {
        if(heaterWindow){
            heaterWindow.Close();
            return;
        }
        OpenWindow();
    }

    /// <summary>
    /// Entity interactions skip the window and toggle the fire.
    /// </summary>
    public void InteractAction(EntityManager.Entity entity)
    {
        ToggleActive();
    }

    private void OpenWindow()
    {
        if (haveSpineAnimation)
            skeleton.state.SetAnimation(0, l_openAnim, false);
        if(turnOn)
            AudioManager.Instance.SpawnAndPlay(turnOn, transform, false);
        MenuManager.Instance.OpenHeater(this);
    }
    #endregion

    #region Custom Activation implementation

    /// <summary>
    /// With markToSave, lighting needs fuel and burns one unit first; without it, only the burn
    /// loop restarts from the existing FuelTime. Returns worldItem.active, which ConsumeFuel
    /// enables.
    /// </summary>
    public bool Activate(bool markToSave)
    {
        if (markToSave)
        {
            if (!HaveFuel())
                return false;
            ConsumeFuel();
        }
        StopAllCoroutines();
        StartCoroutine(KeepBurning());
        return worldItem.active;
    }

    public void Deactivate(bool markToSave)
    {
        worldItem.Disable(true);
        FuelTime = 0;
        StopAllCoroutines();
        if (heaterWindow)
            heaterWindow.UpdateButton();
    }

    public bool HaveFuel()
    {
        if (fuel != null && fuel.item)
            return true;
        return false;
    }

    /// <summary>
    /// Pushes FuelTime to now plus one unit's time, its FuelTime divided by burnSpeed; e.g. 120 s
    /// fuel at burnSpeed 2 adds 60 s. The item is enabled even when no unit was taken, and then
    /// FuelTime is just the current time.
    /// </summary>
    public void ConsumeFuel()
    {
        float time = 0;
        if (fuel != null && fuel.item && fuel.quantity > 0)
        {
            time = ((fuel.item as IFuel).FuelTime / burnSpeed);
            fuel.quantity--;
            if (fuel.quantity == 0)
                fuel.item = null;
        }
        worldItem.Enable(true);
        FuelTime = TimeManager.Instance.CurrentTime + (double)time;
        if (heaterWindow)
            heaterWindow.GetSlotFromHeater();
    }

    /// <summary>
    /// Time from fuel still in the slot, not the unit burning; e.g. 3 units of 120 s at burnSpeed 2
    /// give 180 s.
    /// </summary>
    public float CalculateFuelTime()
    {
        float time = 0;
        if (fuel != null && fuel.item)
        {
            time = ((fuel.item as IFuel).FuelTime * fuel.quantity / burnSpeed);
        }
        return time;
    }

    private IEnumerator KeepBurning()
    {
        // Sleeps until the burning unit runs out, then burns the next; with none left FuelTime
        // stays behind, the loop ends and the fire goes out.
        while (FuelTime > TimeManager.Instance.CurrentTime)
        {
            yield return new WaitForSeconds((float)(FuelTime - TimeManager.Instance.CurrentTime));
            if (fuel != null && fuel.quantity > 0)
                ConsumeFuel();
        }
        Deactivate(true);
    }

    /// <summary>
    /// Catches up time passed unobserved. If FuelTime is behind, ceil(elapsed / unit time) units
    /// are charged: FuelTime 100, now 250, unit 60 gives ceil(150 / 60) = 3, so FuelTime becomes
    /// 280 and 3 units go; with fewer than 3 in stock the fuel is emptied and the fire goes out.
    /// </summary>
    public void RecalculateFuelTime()
    {
        StopAllCoroutines();
        if (Active)
        {
            double currentTime = TimeManager.Instance.CurrentTime;
            if (FuelTime < currentTime)
            {
                if(fuel == null || fuel.item == null){
                    Deactivate(true);
                    return;
                }
                float time = (fuel.item as IFuel).FuelTime / burnSpeed;
                int count = Mathf.CeilToInt((float)(currentTime - FuelTime) / time);
                if (fuel.quantity < count)
                {
                    fuel.item = null;
                    fuel.quantity = 0;
                    Deactivate(true);
                    return;
                }
                FuelTime += time * count;
                fuel.quantity -= count;
                if (fuel.quantity == 0)
                    fuel.item = null;
            }
            StartCoroutine(KeepBurning());
        }
    }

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

    #endregion

    #region IContainer implementation

    /// <summary>
    /// An empty slot takes any item; otherwise only the same id. Overflow clamps to item.stack and
    /// returns false, e.g. 18 of a stack-20 item plus 5 leaves 20.
    /// </summary>
    public bool AddItem(Item item, int quantity = 1)
    {
        if (fuel == null || fuel.item == null)
        {
            fuel = new ItemQuantity(item, quantity);
            return true;
        }
        if (fuel.item.id == item.id)
        {
            if (fuel.quantity + quantity > item.stack)
            {
                fuel.quantity = item.stack;
                return false;
            }
            fuel.quantity += quantity;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Removing the whole quantity or more empties the slot and still returns true.
    /// </summary>
    public bool RemoveItem(Item item, int quantity = 1)
    {
        if (fuel != null && fuel.item != null && fuel.item.id == item.id)
        {
            if (fuel.quantity > quantity)
            {
                fuel.quantity -= quantity;
                return true;
            }
            else
            {
                fuel = null;
                return true;
            }
        }
        return false;
    }

    public void ClearContainer()
    {
        if (fuel != null)
            fuel = null;
    }

    /// <summary>
    /// Tiles are half-unit cells from the chunk origin, so +0.25 centers the pickup in its cell
    /// before a small random x jitter and tilt.
    /// </summary>
    public void OnGeneratePickup()
    {
        Vector3 chunkPos = worldItem.chunk.cachedPos;
        if (fuel != null && fuel.item != null)
        {
            Pickup pickup = Instantiate(GameManager.Instance.pickup, new Vector3(chunkPos.x + (worldItem.x * 0.5f) + 0.25f + Random.Range(-0.3f, 0.3f),
                                                                                 chunkPos.y + (worldItem.y * 0.5f) + 0.25f, 0), Quaternion.identity);
            pickup.transform.eulerAngles = new Vector3(0, 0, Random.Range(30, -30));
            pickup.Item = fuel.item;
            pickup.Quantity = fuel.quantity;
        }
    }
    #endregion

    /// <summary>
    /// Writes the type tag, FuelTime, a has-fuel flag, then the item and a ushort quantity;
    /// LoadFromStream reads from FuelTime onward.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((ushort)DataType);

        writer.Write(FuelTime);
        if (fuel == null || fuel.item == null)
            writer.Write(false);
        else
        {
            writer.Write(true);
            fuel.item.SaveToStream(writer);
            writer.Write((ushort)fuel.quantity);
        }
    }

    public void LoadFromStream(BinaryReader reader, byte version)
    {
        FuelTime = reader.ReadDouble();
        if (reader.ReadBoolean())
        {
            Item item = ItemFactory.LoadFromStream(reader);
            ushort quantity = reader.ReadUInt16();
            if (fuel == null)
                fuel = new ItemQuantity(item, quantity);
            else
            {
                fuel.item = item;
                fuel.quantity = quantity;
            }
        }
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            RecalculateFuelTime();
    }

    /// <summary>
    /// Runs when the window closes: plays the close animation, persists the world item outside the
    /// map editor through the map or the chunk, and unlinks the window.
    /// </summary>
    public void Closed()
    {
        if(haveSpineAnimation)
            skeleton.state.SetAnimation(0, l_closeAnim, false);
        if(SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor){
            if(Region.Instance.map != null){
                worldItem.SaveInMapChanges();
            }
            else{
                worldItem.chunk.MarkToSave();
            }
        }
        heaterWindow = null;
    }

    #region IInspectable implementation
    public string Title{
        get{ return worldItem.misc.name; }
    }

    public void DrawInspector(Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
    #endregion

}
