using System;
using UnityEngine;
using Spine.Unity;
using System.IO;

/// <summary>
/// Storage chest with a fixed number of slots, lock and permission flags, Spine open and close
/// animation, and binary save data.
/// </summary>
public class Chest : MonoBehaviour, IInteractable, ICustomData, MapEditor.IInspectable, ILocked, IPermission, IContainer
{
    public int size;

    public bool haveSpineAnimation;

    public WorldItem WorldItem
    {
        get
        {
            return worldItem;
        }
    }

    // Datos
    private WorldItem worldItem;

    // Lista de items
    public ItemQuantity[] slots;

    // La interfaz de pantalla del cofre
    [HideInInspector]
    public ChestWindow chestWindow;

    // apertura y cerradura
    private SkeletonAnimation skeleton;
    public SFX openSound;
    public SFX closeSound;

    public bool locked;
    public bool permission = true;
    private const string l_openAnim = "open";
    private const string l_closeAnim = "close";
    private const string l_closedAnim = "closed";

    // Traducciones
    private const string l_open = "ui.Open";
    private const string l_close = "ui.Close";

    #region Atributos

    public CustomDataType DataType
    {
        get
        {
            return CustomDataType.Chest;
        }
    }


    public bool Locked
    {
        get
        {
            return locked;
        }
        set
        {
            locked = value;

            // Changes are saved to map edits when a map is loaded, otherwise to the chunk save.
            if (Region.Instance.map != null)
                worldItem.SaveInMapChanges();
            else
                worldItem.chunk.MarkToSave();
        }
    }

    public bool Permission
    {
        get
        {
            return permission;
        }
        set
        {
            permission = value;

            if (Region.Instance.map != null)
                worldItem.SaveInMapChanges();
            else
                worldItem.chunk.MarkToSave();
        }
    }

    #endregion

    #region Setup

    /// <summary>
    /// Inicio del cofre
    /// </summary>
    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
        // Any earlier contents are discarded; LoadFromStream must run after Init to fill the
        // slots.
        slots = new ItemQuantity[size];

        if (haveSpineAnimation)
        {
            skeleton = GetComponentInChildren<SkeletonAnimation>();
            skeleton.state.SetAnimation(0, l_closedAnim, false);
        }
    }

    #endregion

    #region Interaccion

    /// <summary>
    /// Nos dice si podemos interactuar con el cofre
    /// </summary>
    public bool HaveInteraction
    {
        get
        {
            return (worldItem.allowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None);
        }
    }

    /// <summary>
    /// El nombre mostrado a la hora de interactuar con el cofre
    /// </summary>
    public string InteractName
    {
        get
        {
            if (chestWindow)
                return LanguageManager.Instance.GetString(l_close);
            else
                return LanguageManager.Instance.GetString(l_open);
        }
    }

    /// <summary>
    /// Lo que sucede al interactuar con el cofre
    /// </summary>
    public void InteractAction()
    {
        // Interaction only ever opens the window; the check order is locked, then permission, then
        // already open.
        StopAllCoroutines();

        // si esta bloqueado
        if (locked)
        {
            GameManager.Instance.player.Entity.DialogueController.SpeakCode("speech.IsLocked");            
        }
        else
        // si no tenemos permiso
        if (!permission)
        {
            GameManager.Instance.player.Entity.DialogueController.SpeakCode("speech.NoPermission");
        }
        else
        // si no esta el chest window, abrimos
        if (!chestWindow)
        {
            OpenChestWindow();
        }
    }

    /// <summary>
    /// Lo que suecede al interactuar con el cofre desde otro personaje
    /// </summary>
    public void InteractAction(EntityManager.Entity entity)
    {
        InteractAction();
    }

    /// <summary>
    /// Abre la ventana del cofre
    /// </summary>
    private void OpenChestWindow()
    {
        if (haveSpineAnimation)
            skeleton.state.SetAnimation(0, l_openAnim, false);

        if (openSound)
            AudioManager.Instance.SpawnAndPlay(openSound, transform, false);

        MenuManager.Instance.OpenChest(this);
    }

    /// <summary>
    /// Lo que sucede al rompernos
    /// </summary>
    public void OnGeneratePickup()
    {
        // Dropped items are placed by block coordinate at 0.5 units per block, centered with 0.25
        // and scattered by up to 0.3 horizontally.
        Vector3 pos = worldItem.chunk.cachedPos;

        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] != null && slots[i].item != null)
            {
                Pickup newItem = Instantiate(GameManager.Instance.pickup, 
                    new Vector3(pos.x + worldItem.x * 0.5f + 0.25f + UnityEngine.Random.Range(-0.3f, 0.3f), pos.y + worldItem.y * 0.5f + 0.25f, 0),
                    Quaternion.identity);


                newItem.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));
                newItem.Item = slots[i].item;
                newItem.Quantity = slots[i].quantity;
            }
        }
    }

    #endregion

    #region Botin

    /// <summary>
    /// Añadimos un item al cofre
    /// </summary>
    public bool AddItem(Item item, int quantity = 1)
    {
        // primero miramos si no es acumulable, y si ya tenemos uno de esos, para acumularlo
        if (item.stackable)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                // First pass tops up existing stacks; overflow carries to the next matching slot,
                // e.g. stack 10 holding 8 plus 5 fills to 10 and carries 3.
                if (slots[i] != null && slots[i].item.id == item.id && slots[i].quantity < item.stack)
                {
                    if (slots[i].quantity + quantity <= item.stack)
                    {
                        slots[i].quantity += quantity;
                        return true;
                    }
                    else
                    {
                        int newQuantity = slots[i].quantity + quantity;
                        slots[i].quantity = item.stack;
                        quantity = newQuantity - item.stack;
                    }
                }
            }
        }

        // recorremos buscando un hueco libre
        for (int i = 0; i < slots.Length; i++)
        {
            if (slots[i] == null)
            {
                // Second pass fills empty slots with at most one full stack each.
                if (quantity <= item.stack)
                {
                    slots[i] = new ItemQuantity(item, quantity);
                    return true;
                }
                else
                {
                    slots[i] = new ItemQuantity(item, item.stack);
                    quantity -= item.stack;
                }
            }
        }

        // Returns false when space runs out, but stacks filled before that remain filled, so a
        // failed add may have stored part of the quantity.
        return false;
    }


    /// <summary>
    /// Quita un item del cofre
    /// </summary>
    public bool RemoveItem(Item item, int quantity = 1)
    {
        for (int i=0; i<slots.Length; i++)
        {
            // Removal spans several slots; if fewer items exist than asked, every match is emptied
            // and false is returned.
            if (slots[i] != null && slots[i].item.id == item.id)
            {
                // si quitamos más de los que tenemos, lo ponemos a 0 y pasamos a buscar los q falta al siguiente slot
                if (quantity > slots[i].quantity)
                {
                    quantity -= slots[i].quantity;
                    slots[i] = null;
                }
                else
                // si la cantidad a quitar es menor a la que tenemos, se lo quitamos a este item
                {
                    if (quantity == slots[i].quantity)
                    {
                        slots[i] = null;
                        return true;
                    }
                    else
                    {
                        slots[i].quantity -= quantity;
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public void ClearContainer()
    {
        for (int i = 0; i < slots.Length; i++)
        {
            slots[i] = null;
        }
    }

    #endregion

    #region Guardar y cargar

    /// <summary>
    /// Guarda los datos de un cofre en stream
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((ushort)DataType);
        // Size is written as a byte, so it must stay under 256; quantities are written as ushort
        // (up to 65535).
        writer.Write((byte)size);

        // guardamos todos los items
        for (int i = 0; i < size; ++i)
        {
            if (slots[i] == null || slots[i].item == null)
            {
                writer.Write(false);
            }
            else
            {
                writer.Write(true);
                slots[i].item.SaveToStream(writer);
                writer.Write((ushort)slots[i].quantity);
            }
        }
        // Permission is written before locked, and the loader reads them in that order.
        writer.Write(permission);
        writer.Write(locked);
    }

    /// <summary>
    /// Cargar datos en stream
    /// </summary>
    public void LoadFromStream(BinaryReader reader, byte version)
    {
        // si estamos en la scene de inicio, los cofres se guardan en el array itemsToSpawn
        if (version < 4 && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            // leemos los items y los añadimos al itemsToSpawn
            for (int i = 0; i < size; ++i)
            {
                if (reader.ReadBoolean())
                {
                    Item item = ItemFactory.LoadFromStream(reader);
                    ushort quantity = reader.ReadUInt16();

                    worldItem.itemsToSpawn.Add(new ItemIdContainer(item.id, quantity, quantity, 1f));
                }
            }

            // The permission and lock flags only exist in saves of version 3 and later; older data
            // keeps the current values.
            if (version >= 3)
            {
                permission = reader.ReadBoolean();
                locked = reader.ReadBoolean();
            }
            return;
        }

        // leemos la info normal
        for (int i = 0; i < size; ++i)
        {
            // Slots marked empty in the save are left as they are, not cleared.
            if (reader.ReadBoolean())
            {
                Item item = ItemFactory.LoadFromStream(reader);
                ushort quantity = reader.ReadUInt16();
                if (slots[i] == null)
                    slots[i] = new ItemQuantity(item, quantity);
                else
                {
                    slots[i].item = item;
                    slots[i].quantity = quantity;
                }
            }
        }

        if (version >= 3)
        {
            permission = reader.ReadBoolean();
            locked = reader.ReadBoolean();
        }
    }

    #endregion

    #region Cerrado

    /// <summary>
    /// Lo que suecede al cerrar el cofre
    /// </summary>
    public void Closed()
    {
        if (haveSpineAnimation)
            skeleton.state.SetAnimation(0, l_closeAnim, false);

        if (closeSound)
            AudioManager.Instance.SpawnAndPlay(closeSound, transform, false);

        if (Region.Instance.map != null)
            worldItem.SaveInMapChanges();
        else
            worldItem.chunk.MarkToSave();

        // Clearing the window reference makes the name read Open again and allows reopening.
        chestWindow = null;
    }

    #endregion

    #region Editor

    public string Title
    {
        get
        {
            return worldItem.misc.itemName;
        }
    }

    /// <summary>
    /// Elementos que apareceran en el inspector al cargar un box en el editor de mapas
    /// </summary>
    public void DrawInspector(MapEditor.Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
        inspector.AddField(this, "locked");
        inspector.AddField(this, "permission");
        inspector.AddContainer(worldItem);
    }

    #endregion
}
