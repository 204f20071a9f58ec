/*
 * Drives a door whose open state is the world item's active flag. Opening plays the open animation
 * and turns off the collider and shadow, and closing does the reverse. Interaction toggles that
 * state unless the door is locked or lacks permission; in that case a player, or a caller with no
 * entity, hears a spoken line instead. The locked and permission flags are saved with the object,
 * and each state change is queued for saving in the map editor, the region map or the chunk.
 */
using UnityEngine;
using Spine.Unity;
using System.IO;

public class Door : MonoBehaviour, IInteractable, ICustomData, MapEditor.IInspectable, ILocked, IPermission, ICustomActivation
{
    public WorldItem WorldItem { get; private set; }
    SkeletonAnimation skeleton;

    public BoxCollider2D col;
    public MeshRenderer shadowRenderer;

    /// <summary>
    /// Raw fields written by the map editor and by LoadFromStream. The Locked and Permission
    /// properties also save the change.
    /// </summary>
    public bool locked = false;
    public bool permission = true;

    const string l_openAnim = "open";
    const string l_closeAnim = "close";
    const string l_closedAnim = "closed";
    const string l_openedAnim = "opened";

    public SFX openSound, closeSound;
    public CustomDataType DataType { get => CustomDataType.Door; }

    const string l_open = "ui.Open";
    const string l_close = "ui.Close";

    /// <summary>
    /// Locking an open door asks WorldItem to deactivate it without a save request, then saves the
    /// change itself.
    /// </summary>
    public bool Locked
    {
        get { return locked; }
        set
        {
            locked = value;
            if(WorldItem.active && locked)
            {
                WorldItem.Deactivate(false);
            }
            if (Region.Instance.map != null)
                WorldItem.SaveInMapChanges();
            else
                WorldItem.chunk.MarkToSave();
        }
    }
    public bool Permission
    {
        get { return permission; }
        set
        {
            permission = value; 
            if (Region.Instance.map != null)
                WorldItem.SaveInMapChanges();
            else
                WorldItem.chunk.MarkToSave();
        }
    }

    /// <summary>
    /// Sets the still pose, opened or closed, without playing the transition animation, and matches
    /// the collider and shadow to it.
    /// </summary>
    public void Init(WorldItem worldItem)
    {
        WorldItem = worldItem;

        skeleton = GetComponentInChildren<SkeletonAnimation>();

        if (worldItem.active)
        {
            skeleton.state.SetAnimation(0, l_openedAnim, false);
            col.enabled = false;
            shadowRenderer.enabled = false;
        }
        else
        {
            skeleton.state.SetAnimation(0, l_closedAnim, false);
            col.enabled = true;
            shadowRenderer.enabled = true;
        }
    }

    public bool HaveInteraction { get { return WorldItem.allowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None; } }

    public string InteractName
    {
        get
        {
            if(WorldItem.active)
                return LanguageManager.Instance.GetString(l_close);
            return LanguageManager.Instance.GetString(l_open);
        }
    }

    public void InteractAction()
    {
        InteractAction(null);
    }
    /// <summary>
    /// Locked is checked before permission. Any entity other than the player is refused silently,
    /// so the door toggles only when it is unlocked and has permission. The sound is chosen from
    /// the state before the toggle.
    /// </summary>
    public void InteractAction(EntityManager.Entity entity)
    {
        StopAllCoroutines();
        if (locked)
        {
            if (entity == null || entity.gameObject.CompareTag("Player"))
            {
                GameManager.Instance.player.Entity.DialogueController.SpeakCode("Is locked");
                return;
            }
        }
        else if (!permission)
        {
            if (entity == null || entity.gameObject.CompareTag("Player"))
            {
                GameManager.Instance.player.Entity.DialogueController.SpeakCode("No permission");
                return;
            }
        }
        else
        {
            if (!WorldItem.active && openSound)
            {
                AudioManager.Instance.SpawnAndPlay(openSound, transform);
            }
            else if(WorldItem.active && closeSound)
            {
                AudioManager.Instance.SpawnAndPlay(closeSound, transform);
            }

            WorldItem.ToogleActive();
        }
    }

    public void OnGeneratePickup()
    {
    }
    /// <summary>
    /// Plays the open animation only when the door was closed, but sets the collider and shadow on
    /// every call. markToSave picks where the change goes: the map in the editor, the region map's
    /// changes, or the chunk. Always returns true.
    /// </summary>
    public bool Activate(bool markToSave)
    {
        bool isChanged = WorldItem.active;

        WorldItem.active = true;
        if (isChanged != WorldItem.active)
            skeleton.state.SetAnimation(0, l_openAnim, false);
        col.enabled = false;
        shadowRenderer.enabled = false;

        if (markToSave)
        {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                WorldItem.SaveInMap();
            else if (Region.Instance.map != null)
                WorldItem.SaveInMapChanges();
            else
                WorldItem.chunk.MarkToSave();
        }
        return true;
    }
    public void Deactivate(bool markToSave)
    {
        bool isChanged = WorldItem.active;

        WorldItem.active = false;
        if(isChanged != WorldItem.active)
            skeleton.state.SetAnimation(0, l_closeAnim, false);
        col.enabled = true;
        shadowRenderer.enabled = true;

        if (markToSave)
        {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                WorldItem.SaveInMap();
            else if (Region.Instance.map != null)
                WorldItem.SaveInMapChanges();
            else
                WorldItem.chunk.MarkToSave();
        }
    }

    public string Title => WorldItem.misc.itemName;
    public void DrawInspector(MapEditor.Inspector inspector)
    {
        inspector.AddField(WorldItem, "allowInteraction");
        inspector.AddField(this, nameof(locked));
        inspector.AddField(this, nameof(permission));
    }

    /// <summary>
    /// Writes permission before locked. LoadFromStream must read them in that order, starting after
    /// the type tag.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((ushort)DataType);
        writer.Write(permission);
        writer.Write(locked);
    }
    /// <summary>
    /// Sets the fields directly, so no deactivation or save is triggered.
    /// </summary>
    public void LoadFromStream(BinaryReader reader, byte version)
    {
        permission = reader.ReadBoolean();
        locked = reader.ReadBoolean();
    }
}
