/*
 * Links a villager to a workstation or bed in one of the player's cities and keeps both sides of
 * the link in step. Init must set the world item before Start, because the icon, the position key
 * and the city checks all read its chunk. Assign and RemoveAssign update the NPC's records and the
 * icon, then mark the chunk for saving. The linked NPC is saved by its city id and looked up again
 * on load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AssignSpot : MonoBehaviour, IAssignable, ICustomData
{
    public AssignType type;
    public Job allowedJob;
    public byte wp;
    [HideInInspector]
    public AssignWorkerWindow assignWorkerWindow;
    public Vector2 windowOffset;
    public SpriteRenderer assignIcon;
    public Sprite villagerAssigned;
    public Sprite villagerNotAssigned;
    [System.NonSerialized]
    public EntityManager.NPCData npcData;

    [Header("Caring")]
    public bool needCaring;
    public List<Caring> caringWays = new List<Caring>();

    private const string l_assignWorker = "ui.AssignWorker";
    private const string l_assign = "ui.Assign";

    public CustomDataType DataType
    {
        get { return CustomDataType.AssignSpot; }
    }

    public WorldItem WorldItem { get; private set; }

    public EntityManager.NPCData NPCData
    {
        get { return npcData; }
    }

    /// <summary>
    /// Key that identifies this spot in the NPC's work list or bed slot, built from the item id,
    /// the item's position and wp. The checks below compare against it.
    /// </summary>
    private WorkPosition SpotPosition
    {
        get { return new WorkPosition((ushort)WorldItem.misc.id, WorldItem.rx, WorldItem.ry, wp); }
    }

    public void Start()
    {
        RefreshIcon(npcData != null ? villagerAssigned : villagerNotAssigned);
    }

    public void Init(WorldItem worldItem)
    {
        WorldItem = worldItem;
    }

    public bool CanAssign
    {
        get { return WorldItem.chunk.City != null && WorldItem.chunk.City.nationName == GameManager.Instance.player.nationName; }
    }

    public string AssignName
    {
        get
        {
            if (type == AssignType.Workstation)
                return LanguageManager.Instance.GetString(l_assignWorker);
            return LanguageManager.Instance.GetString(l_assign);
        }
    }

    public bool NeedCaring
    {
        get { return needCaring; }
    }

    /// <summary>
    /// Tests the entries in order, each against a fresh random draw; the last entry is the fallback
    /// and is never tested, so the list needs at least one entry. With probabilities 0.5 and 0.5
    /// followed by a third entry, the chances are 50%, 25% and 25%.
    /// </summary>
    public Caring GetCaring()
    {
        for (int i = 0; i < caringWays.Count - 1; i++)
        {
            if (Random.value <= caringWays[i].probability)
                return caringWays[i];
        }
        return caringWays[caringWays.Count - 1];
    }

    public void AssignAction()
    {
        if (WorldItem.chunk.City == null)
            return;

        if (assignWorkerWindow)
        {
            assignWorkerWindow.Close();
            return;
        }

        // Drops a stale link first, so the window shows the true state.
        switch (type)
        {
            case AssignType.Workstation:
                CheckWorker();
                break;
            case AssignType.Bed:
                CheckBed();
                break;
        }
        StartCoroutine(OpenWindow());
    }

    public void Assign(EntityManager.NPCData npcData)
    {
        // A null NPC only switches the icon to unassigned; no position is recorded.
        if (npcData == null)
        {
            RefreshIcon(villagerNotAssigned);
            return;
        }

        this.npcData = npcData;
        WorldItem.timeSpawned = TimeManager.Instance.CurrentTime;
        RefreshIcon(villagerAssigned);

        // A workstation is added to the NPC's work positions, while a bed replaces its single bed
        // position.
        switch (type)
        {
            case AssignType.Workstation:
                npcData.AddWorkPosition(SpotPosition);
                break;
            case AssignType.Bed:
                npcData.bedPosition = SpotPosition;
                break;
        }
        WorldItem.chunk.MarkToSave();
    }

    /// <summary>
    /// If the NPC no longer lists this spot, the spot drops its side of the link too.
    /// </summary>
    public void CheckWorker()
    {
        if (npcData != null && !npcData.CheckWorkPosition(SpotPosition))
            ClearAssignment();
    }

    public void CheckBed()
    {
        if (npcData != null && !npcData.CheckBedPosition(SpotPosition))
            ClearAssignment();
    }

    public void RemoveAssign()
    {
        if (npcData == null)
            return;

        switch (type)
        {
            case AssignType.Workstation:
                npcData.RemoveWorkPosition(SpotPosition);
                break;
            case AssignType.Bed:
                npcData.bedPosition = default(WorkPosition);
                break;
        }
        ClearAssignment();
    }

    private void ClearAssignment()
    {
        npcData = null;
        RefreshIcon(villagerNotAssigned);
        WorldItem.chunk.MarkToSave();
    }

    private void RefreshIcon(Sprite sprite)
    {
        if (!assignIcon)
            return;

        bool inCity = WorldItem.chunk.City != null;
        assignIcon.gameObject.SetActive(inCity);
        if (inCity)
            assignIcon.sprite = sprite;
    }

    private IEnumerator OpenWindow()
    {
        // The window is shared by every spot, so an open one is closed and given 0.2 seconds
        // before it reopens for this spot.
        if (MenuManager.Instance.assignWorker.isOpen)
        {
            MenuManager.Instance.assignWorker.Close();
            yield return new WaitForSeconds(0.2f);
        }
        MenuManager.Instance.assignWorker.Open(this, windowOffset, type);
    }

    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((ushort)DataType);
        // Writes the NPC's city id after the type tag, or -1 when nobody is assigned.
        if (npcData != null)
            writer.Write(npcData.CityID);
        else
            writer.Write(-1);
    }

    public void LoadFromStream(BinaryReader reader, byte version)
    {
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu)
            return;

        int cityId = reader.ReadInt32();
        // The NPC is looked up only when an id was saved and the chunk has a city.
        if (cityId != -1 && WorldItem.chunk.City != null)
            npcData = WorldItem.chunk.City.GetNPCByID(cityId);
    }

    public enum AssignType
    {
        Workstation = 0,
        Bed = 1
    }
}
