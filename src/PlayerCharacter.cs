/*
 * Keeps the player's identity, appearance, stats, dialogue variables, quests, technologies and
 * checkpoint, and turns the interact and assign keys into actions on a hovered NPC or world item.
 * Load reads a fixed binary layout whose second block starts at byte 128, hands the inventory part
 * to MenuManager's inventory, and parks health, hunger, thirst and stamina until ApplyStats can
 * put them on the initialised EntityInfo. Save writes the same layout back, taking live stats from
 * EntityInfo when it exists. Variable setters, quest stage changes and new quests raise events.
 * Quest rewards feed back into the inventory and int variables.
 */
using System.Collections.Generic;
using System.IO;
using EntityManager;
using RiseQuest;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The player's own data on top of its Entity: identity, the variables dialogues, quests and
/// events read and write, quests, technologies and checkpoint. Loaded from and saved to
/// playerData.bin in the layout MainMenuManager.SaveChar writes; version 7 appends the data
/// this class adds after that layout.
/// </summary>
public class PlayerCharacter : MonoBehaviour
{
    /// <summary>
    /// The delegate types behind the events below; quest listeners get the QuestStatus object kept
    /// in activeQuests.
    /// </summary>
    public delegate void QuestDelegate(QuestStatus quest);
    public delegate void QuestStageDelegate(QuestStatus quest, List<RQ_Reward> rewards);
    public delegate void IntDelegate(string key, int value);
    public delegate void BoolDelegate(string key, bool value);

    public event QuestDelegate QuestAdded;
    /// <summary>
    /// Raised before the stage changes, so listeners still see the stage being left.
    /// </summary>
    public event QuestDelegate OnBeforeQuestStageChanged;
    /// <summary>
    /// Raised after the rewards were given, with the reward list of the stage that was left.
    /// </summary>
    public event QuestStageDelegate QuestStageChanged;
    /// <summary>
    /// Only SetInt and SetBool raise events; SetFloat, SetString and the time setters change values
    /// without notice.
    /// </summary>
    public event IntDelegate OnSetInt;
    public event BoolDelegate OnSetBool;

    /// <summary>
    /// Written as the first int of every save; Load reads the progress section only when the stored
    /// number is 7 or more.
    /// </summary>
    private const int version = 7;

    /// <summary>Shown while the player stands at an exit that "Up" enters.</summary>
    public GameObject upToEnterMark;

    [HideInInspector] public string regionID;
    [HideInInspector] public string startID;
    [HideInInspector] public string nationName = "";
    [HideInInspector] public string charName;
    [HideInInspector] public Age currentAge;
    [HideInInspector] public Gender gender;

    [HideInInspector] public EntityInfo entityInfo;

    /// <summary>Every quest taken, finished ones included (their stage is "Completed").</summary>
    public List<QuestStatus> activeQuests = new List<QuestStatus>();
    /// <summary>
    /// Ids of learned technologies; AddTechnology keeps each id at most once.
    /// </summary>
    private readonly List<int> technologies = new List<int>();

    private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
    /// <summary>
    /// Moments of game time, compared against TimeManager.CurrentTime by dialogue conditions.
    /// </summary>
    private readonly Dictionary<string, double> times = new Dictionary<string, double>();

    private string checkpointID = "";
    /// <summary>
    /// The region the checkpoint was set in; GetStartID uses the checkpoint only when entering this
    /// region.
    /// </summary>
    private string checkpointRegion = "";

    // Values of the file layout this class keeps only to write them back.
    private bool prefab;
    private bool customised;
    private string title = "";
    private byte job;
    private string className = "";
    private double money;
    private byte skinColor, hairColor, facialHairColor;
    private int face, hair, facialHair;
    private int maxHealth = 100, maxHunger = 100, maxStamina = 80;
    private float staminaDrain = 24f;
    private byte statPoints;
    private int toolSize;
    private string cover = "";
    private bool dead, pk;
    /// <summary>
    /// Exactly eight ints are read and written, so the array length is part of the file layout.
    /// </summary>
    private readonly int[] counters = new int[8];

    /// <summary>
    /// How many exits the player stands in right now; UpToEnter keeps it at zero or above.
    /// </summary>
    private int upToEnterCount;

    private Entity entity;
    public Entity Entity
    {
        get
        {
            if (entity == null)
                entity = GetComponent<Entity>();
            return entity;
        }
    }

    void Awake()
    {
        entity = GetComponent<Entity>();
        entityInfo = GetComponent<EntityInfo>();
        if (upToEnterMark)
            upToEnterMark.SetActive(false);
    }

    /// <summary>
    /// The interact and assign keys act on what HotkeyViewer offers: while a hovered NPC's DialogueCollider keeps the
    /// prompt forced on, Interact talks to it and Assign opens the NPC window of a villager of the player's nation's city;
    /// otherwise they act on the world item under the pointer within distance 6.
    /// Late, so MenuManager's Update has seen the key before a window it opens is there.
    /// </summary>
    void LateUpdate()
    {
        // The keys are read by name through cInput; nothing happens unless one of them was pressed
        // this frame and the game is in the Playing state.
        bool interact = cInput.GetKeyDown("Interact"), assign = cInput.GetKeyDown("Assign");
        if ((!interact && !assign) || GameManager.Instance.State != GameState.Playing)
            return;
        // In this branch the method always returns, so world items are never used while the prompt
        // is forced on.
        if (HotkeyViewer.Instance.IsForceEnabled)
        {
            List<RaycastResult> hits = new List<RaycastResult>();
            // Raycasts the UI under the mouse; only the topmost hit is checked for a
            // DialogueCollider.
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, hits);
            DialogueCollider dialogue = hits.Count > 0 ? hits[0].gameObject.GetComponentInParent<DialogueCollider>() : null;
            // Because of the else-if, pressing both keys on an NPC starts the dialogue and skips
            // the NPC window.
            if (interact && dialogue != null)
                dialogue.StartDialogue();
            else if (assign && dialogue != null && dialogue.controller.npc != null && dialogue.controller.npc.City != null && dialogue.controller.npc.City.nationName == nationName)
                MenuManager.Instance.OpenNPCWindow(dialogue.controller.npc.NpcData);
            return;
        }
        ChunkBlock chunkBlock = Region.Instance.GetChunkBlock();
        // Needs a loaded chunk under the pointer, the pointer off any canvas and the block within
        // distance 6 of the entity.
        if (!chunkBlock.chunk || PointerOverCanvas.over || !Entity.CheckAllowedDistance(6))
            return;
        BlockItemMarked blockItem = chunkBlock.chunk.registeredBlocks[chunkBlock.x, chunkBlock.y];
        if (blockItem.type == MarkedType.None)
            return;
        // Unlike the NPC case, these two checks are independent, so both keys pressed together can
        // interact and assign in the same frame.
        if (interact && blockItem.worldItem.IsInteractable && blockItem.worldItem.interactable.HaveInteraction)
            blockItem.worldItem.Interact();
        if (assign && blockItem.worldItem.IsAssignable && blockItem.worldItem.assignable.CanAssign)
            blockItem.worldItem.Assign();
    }

    #region Load and save
    /// <summary>
    /// Reads playerData.bin: identity, appearance, inventory (into MenuManager's inventory),
    /// stats, and from version 7 on the variables, quests, technologies, checkpoint and thirst.
    /// </summary>
    public void Load(string path)
    {
        using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (BinaryReader r = new BinaryReader(fs))
        {
            // The stored version, not the version constant, decides whether the progress section
            // exists.
            int v = r.ReadInt32();
            prefab = r.ReadBoolean();
            gender = (Gender)r.ReadByte();
            regionID = r.ReadString();
            startID = r.ReadString();
            // Health and hunger are kept in locals and stored only at the end, once the rest of
            // the file has been read.
            float health = r.ReadSingle();
            float hunger = r.ReadSingle();

            // The second block always starts at byte 128, whatever the length of the header
            // strings before it.
            fs.Position = 128;

            customised = r.ReadBoolean();
            charName = r.ReadString();
            title = r.ReadString();
            job = r.ReadByte();
            className = r.ReadString();
            money = r.ReadDouble();
            skinColor = r.ReadByte();
            face = r.ReadInt32();
            hair = r.ReadInt32();
            hairColor = r.ReadByte();
            // Facial hair is stored only for male characters, so the gender read above must come
            // first and Save must use the same test.
            if (gender == Gender.Male)
            {
                facialHair = r.ReadInt32();
                facialHairColor = r.ReadByte();
            }

            // LoadInventory must leave the stream right after the inventory data, since the stats
            // are read from there.
            MenuManager.Instance.inventory.LoadInventory(r);

            int stamina = r.ReadInt32();
            maxHealth = r.ReadInt32();
            maxHunger = r.ReadInt32();
            maxStamina = r.ReadInt32();
            staminaDrain = r.ReadSingle();
            statPoints = r.ReadByte();
            toolSize = r.ReadInt32();

            cover = r.ReadString();
            // These second copies of regionID and startID replace the ones read from the header.
            regionID = r.ReadString();
            startID = r.ReadString();

            dead = r.ReadBoolean();
            pk = r.ReadBoolean();
            for (int i = 0; i < counters.Length; i++)
                counters[i] = r.ReadInt32();

            // Older files end here, so thirst stays 0 and variables, quests and technologies stay
            // as they were.
            if (v >= 7)
                LoadProgress(r);

            // Stats are not put on the entity here; ApplyStats does that once the entity is
            // initialised.
            ApplyAppearance();
            savedHealth = health;
            savedHunger = hunger;
            savedStamina = stamina;
        }
    }

    // Stats are applied once the entity is initialised (ApplyStats).
    private float savedHealth, savedHunger, savedThirst;
    private int savedStamina;

    /// <summary>
    /// Puts the loaded stats on the initialised entity. A new character (health 0) or one saved
    /// dead starts with full bars.
    /// </summary>
    public void ApplyStats()
    {
        // Without EntityInfo the saved values stay parked and Save keeps writing them back
        // unchanged.
        if (entityInfo == null)
            return;
        if (savedHealth <= 0 || dead)
        {
            // A saved health of 0 or less, or a character saved dead, gets full bars, and the dead
            // flag is cleared so the next Save does not repeat it.
            entityInfo.FillBars();
            dead = false;
        }
        else
        {
            // Fractions round up, so a saved 42.3 health becomes 43 and a living character never
            // drops to 0.
            entityInfo.CurrentHp = Mathf.CeilToInt(savedHealth);
            entityInfo.CurrentHunger = Mathf.CeilToInt(savedHunger);
            entityInfo.CurrentThirst = Mathf.CeilToInt(savedThirst);
            entityInfo.CurrentStamina = savedStamina;
        }
    }

    void ApplyAppearance()
    {
        SpineCharacter spineChar = GetComponentInChildren<SpineCharacter>(true);
        if (spineChar == null)
            return;
        spineChar.gender = gender;
        spineChar.selectedSkinColor = (SpineCharacter.SkinColor)skinColor;
        spineChar.selectedFace = face;
        spineChar.selectedHair = hair;
        spineChar.selectedHairColor = (SpineCharacter.HairColor)hairColor;
        spineChar.selectedFacialHair = facialHair;
        spineChar.selectedFacialHairColor = (SpineCharacter.HairColor)facialHairColor;
        spineChar.Init();
    }

    /// <summary>Writes playerData.bin in the SaveChar layout (version 7) plus the progress section.</summary>
    public void Save(string path)
    {
        // FileMode.Create truncates an existing save, so a failure part way leaves an incomplete
        // file.
        using (FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
        using (BinaryWriter w = new BinaryWriter(fs))
        {
            w.Write(version);
            w.Write(prefab);
            w.Write((byte)gender);
            w.Write(regionID ?? "");
            w.Write(startID ?? "");
            // Live values are used when EntityInfo exists; otherwise the loaded values are written
            // back, so saving before ApplyStats keeps them.
            w.Write(entityInfo != null ? (float)entityInfo.CurrentHp : savedHealth);
            w.Write(entityInfo != null ? (float)entityInfo.CurrentHunger : savedHunger);

            // The header must fit in 128 bytes, or the block written from here overwrites its end.
            fs.Position = 128;

            w.Write(customised);
            w.Write(charName ?? "");
            w.Write(title);
            w.Write(job);
            w.Write(className);
            w.Write(money);
            w.Write(skinColor);
            w.Write(face);
            w.Write(hair);
            w.Write(hairColor);
            if (gender == Gender.Male)
            {
                w.Write(facialHair);
                w.Write(facialHairColor);
            }

            MenuManager.Instance.inventory.SaveInventory(w);

            w.Write(entityInfo != null ? entityInfo.CurrentStamina : savedStamina);
            w.Write(maxHealth);
            w.Write(maxHunger);
            w.Write(maxStamina);
            w.Write(staminaDrain);
            w.Write(statPoints);
            w.Write(toolSize);

            w.Write(cover);
            // Written twice, as Load expects: in the header and again here.
            w.Write(regionID ?? "");
            w.Write(startID ?? "");

            // Death comes from the entity's current state, not from the dead field read at load.
            w.Write(Entity != null && Entity.CurrentState == Entity.State.Dead);
            w.Write(pk);
            for (int i = 0; i < counters.Length; i++)
                w.Write(counters[i]);

            SaveProgress(w);
        }
    }

    /// <summary>
    /// Progress section (version 7): nation, age, variables, quests,
    /// technologies, checkpoint and thirst. WorldMapChar reads the same section.
    /// </summary>
    void SaveProgress(BinaryWriter w)
    {
        w.Write(nationName ?? "");
        w.Write((byte)currentAge);

        // Each dictionary is written as its count followed by key and value pairs, in the same
        // order ReadProgress reads them.
        w.Write(ints.Count);
        foreach (var pair in ints) { w.Write(pair.Key); w.Write(pair.Value); }
        w.Write(floats.Count);
        foreach (var pair in floats) { w.Write(pair.Key); w.Write(pair.Value); }
        w.Write(bools.Count);
        foreach (var pair in bools) { w.Write(pair.Key); w.Write(pair.Value); }
        w.Write(strings.Count);
        foreach (var pair in strings) { w.Write(pair.Key); w.Write(pair.Value ?? ""); }
        w.Write(times.Count);
        foreach (var pair in times) { w.Write(pair.Key); w.Write(pair.Value); }

        // Completed quests are included, since they stay in activeQuests with the Completed stage.
        w.Write(activeQuests.Count);
        for (int i = 0; i < activeQuests.Count; i++)
            activeQuests[i].SaveToStream(w);

        w.Write(technologies.Count);
        for (int i = 0; i < technologies.Count; i++)
            w.Write(technologies[i]);

        w.Write(checkpointID ?? "");
        w.Write(checkpointRegion ?? "");
        // Thirst is the last value of the file.
        w.Write(entityInfo != null ? (float)entityInfo.CurrentThirst : savedThirst);
    }

    void LoadProgress(BinaryReader r)
    {
        // The collections are not cleared first, so anything already in them stays next to the
        // loaded entries.
        ReadProgress(r, out nationName, out currentAge, ints, floats, bools, strings, times, activeQuests);

        int count = r.ReadInt32();
        for (int i = 0; i < count; i++)
            technologies.Add(r.ReadInt32());

        checkpointID = r.ReadString();
        checkpointRegion = r.ReadString();
        savedThirst = r.ReadSingle();
    }

    /// <summary>
    /// Reads the progress section up to the technologies; shared with WorldMapChar.
    /// </summary>
    public static void ReadProgress(BinaryReader r, out string nationName, out Age currentAge,
        Dictionary<string, int> ints, Dictionary<string, float> floats, Dictionary<string, bool> bools,
        Dictionary<string, string> strings, Dictionary<string, double> times,
        List<QuestStatus> quests)
    {
        nationName = r.ReadString();
        currentAge = (Age)r.ReadByte();

        int count = r.ReadInt32();
        // The dictionary indexer is used, so if a key repeats, the later value wins instead of
        // throwing.
        for (int i = 0; i < count; i++) ints[r.ReadString()] = r.ReadInt32();
        count = r.ReadInt32();
        for (int i = 0; i < count; i++) floats[r.ReadString()] = r.ReadSingle();
        count = r.ReadInt32();
        for (int i = 0; i < count; i++) bools[r.ReadString()] = r.ReadBoolean();
        count = r.ReadInt32();
        for (int i = 0; i < count; i++) strings[r.ReadString()] = r.ReadString();
        count = r.ReadInt32();
        for (int i = 0; i < count; i++) times[r.ReadString()] = r.ReadDouble();

        count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            // Every quest record is read so the stream stays aligned; only those whose quest data
            // exists are kept.
            QuestStatus qs = QuestStatus.LoadFromStream(r);
            if (qs.Quest != null)
                quests.Add(qs);
        }
    }
    #endregion

    #region Variables
    public int GetInt(string key, int defaultValue = 0)
    {
        int value;
        return ints.TryGetValue(key, out value) ? value : defaultValue;
    }

    public float GetFloat(string key, float defaultValue = 0f)
    {
        float value;
        return floats.TryGetValue(key, out value) ? value : defaultValue;
    }

    public bool GetBool(string key, bool defaultValue = false)
    {
        bool value;
        return bools.TryGetValue(key, out value) ? value : defaultValue;
    }

    public string GetString(string key, string defaultValue = "")
    {
        string value;
        return strings.TryGetValue(key, out value) ? value : defaultValue;
    }

    /// <summary>A time variable is a moment of game time (TimeManager.CurrentTime); missing gives the default.</summary>
    public double GetTime(string key, double defaultValue = double.MaxValue)
    {
        // With the default of double.MaxValue, an unset time never arrives when compared with the
        // current time.
        double value;
        return times.TryGetValue(key, out value) ? value : defaultValue;
    }

    public void SetInt(string key, int value)
    {
        ints[key] = value;
        if (OnSetInt != null)
            OnSetInt(key, value);
    }

    public void SetFloat(string key, float value)
    {
        floats[key] = value;
    }

    public void SetBool(string key, bool value)
    {
        bools[key] = value;
        if (OnSetBool != null)
            OnSetBool(key, value);
    }

    public void SetString(string key, string value)
    {
        strings[key] = value;
    }

    /// <summary>Sets the moment that lies value game seconds after now.</summary>
    public void SetTime(string key, double value)
    {
        // With CurrentTime 1000 and value 60, the stored moment is 1060.
        times[key] = TimeManager.Instance.CurrentTime + value;
    }

    /// <summary>Sets the moment as given, not counted from now.</summary>
    public void SetTimePure(string key, double value)
    {
        times[key] = value;
    }

    /// <summary>Text of a variable of any type for "{name}" in dialogue text; an unknown name is returned as is.</summary>
    public string GetVariableToString(string key)
    {
        // A name found in several dictionaries shows the first match, in the order string, int,
        // float, bool, time.
        if (strings.ContainsKey(key)) return strings[key];
        if (ints.ContainsKey(key)) return ints[key].ToString();
        if (floats.ContainsKey(key)) return floats[key].ToString();
        if (bools.ContainsKey(key)) return bools[key].ToString();
        if (times.ContainsKey(key)) return times[key].ToString();
        return key;
    }
    #endregion

    #region Quests
    public void AddQuest(string questID)
    {
        // A quest is taken at most once; calling this again, even after completion, does nothing.
        if (HasQuest(questID))
            return;
        RQ_Quest quest;
        if (!RQ_QuestManager.Instance.TryGetQuest(questID, out quest))
        {
            Debug.LogWarning("Quest not found: " + questID);
            return;
        }
        QuestStatus status = new QuestStatus(quest);
        activeQuests.Add(status);
        if (QuestAdded != null)
            QuestAdded(status);
    }

    /// <summary>Moves the quest to newStageID and gives the rewards of the stage it leaves.</summary>
    public void ChangeQuestStage(string questID, string newStageID)
    {
        QuestStatus status = GetQuest(questID);
        // A quest on the Completed stage has no stage data, so once completed it can no longer
        // change stage.
        if (status == null || status.Stage == null)
            return;
        if (OnBeforeQuestStageChanged != null)
            OnBeforeQuestStageChanged(status);

        // ChangeStage returns the rewards of the stage being left; they are given before
        // QuestStageChanged is raised.
        List<RQ_Reward> rewards = status.ChangeStage(newStageID);
        GiveRewards(rewards);

        if (QuestStageChanged != null)
            QuestStageChanged(status, rewards);
    }

    public void CompleteQuest(string questID)
    {
        // If the quest cannot be found, AddQuest adds nothing and the stage change below does
        // nothing too.
        if (!HasQuest(questID))
            AddQuest(questID);
        ChangeQuestStage(questID, "Completed");
    }

    void GiveRewards(List<RQ_Reward> rewards)
    {
        for (int i = 0; i < rewards.Count; i++)
        {
            switch (rewards[i].type)
            {
                case RewardType.Item:
                    // An item id missing from ItemDatabase gives nothing; other reward types are
                    // ignored.
                    Item item = ItemDatabase.Instance.GetItem(rewards[i].itemID);
                    if (item != null)
                        MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(rewards[i].itemID), rewards[i].quantity, true);
                    break;
                case RewardType.Int:
                    // Adds to the int variable through SetInt, so OnSetInt fires; a variable at 5
                    // with quantity 10 becomes 15.
                    SetInt(rewards[i].name, GetInt(rewards[i].name) + rewards[i].quantity);
                    break;
            }
        }
    }

    /// <summary>True once the quest was ever taken, active or completed.</summary>
    public bool HasQuest(string questID)
    {
        return GetQuest(questID) != null;
    }

    public bool IsQuestCompleted(string questID)
    {
        return GetQuestStage(questID) == "Completed";
    }

    public QuestStatus GetQuest(string questID)
    {
        // Linear search; with AddQuest refusing duplicates, at most one entry matches.
        for (int i = 0; i < activeQuests.Count; i++)
        {
            if (activeQuests[i].questID == questID)
                return activeQuests[i];
        }
        return null;
    }

    /// <summary>Current stage ID, "Completed" for a finished quest, "" for one never taken.</summary>
    public string GetQuestStage(string questID)
    {
        QuestStatus status = GetQuest(questID);
        return status != null ? status.currentStageID : "";
    }
    #endregion

    #region Technologies
    public bool HasTechnology(Technology technology)
    {
        // A null technology counts as known, so an empty requirement slot never blocks.
        return technology == null || technologies.Contains(technology.id);
    }

    public bool HasTechnology(List<Technology> required)
    {
        // An empty list returns true.
        for (int i = 0; i < required.Count; i++)
        {
            if (!HasTechnology(required[i]))
                return false;
        }
        return true;
    }

    /// <summary>Learning a technology of a later age moves the player into that age.</summary>
    public void AddTechnology(Technology technology)
    {
        if (technology == null || technologies.Contains(technology.id))
            return;
        technologies.Add(technology.id);
        // The age only moves forward; removing a technology later does not lower it.
        if (technology.age > currentAge)
            currentAge = technology.age;
        if (MessageManager.Instance != null)
            MessageManager.Instance.AddTechnologyMessage(technology);
    }

    public void RemoveTechnology(Technology technology)
    {
        if (technology != null)
            technologies.Remove(technology.id);
    }
    #endregion

    #region Checkpoint
    public bool HasCheckpoint()
    {
        return !string.IsNullOrEmpty(checkpointID);
    }

    public void SetCheckpoint(Checkpoint checkpoint)
    {
        checkpointID = checkpoint.ID;
        // Records the region active when the checkpoint is set, not a region taken from the
        // checkpoint.
        checkpointRegion = Region.Instance.RegionID;
    }

    public void RemoveCheckpoint()
    {
        checkpointID = "";
        checkpointRegion = "";
    }

    /// <summary>The start ID to use when entering regionName: the checkpoint if it lies there.</summary>
    public string GetStartID(string regionName)
    {
        // With a checkpoint in "Forest", entering "Forest" starts there, while any other region
        // uses startID.
        if (HasCheckpoint() && checkpointRegion == regionName)
            return checkpointID;
        return startID;
    }
    #endregion

    /// <summary>Shows the "up to enter" mark while the player stands in at least one exit.</summary>
    public void UpToEnter(bool show)
    {
        // Overlapping exits are counted: after entering two and leaving one, the count is 1 and
        // the mark stays shown. Extra hides cannot push it below 0.
        upToEnterCount = Mathf.Max(0, upToEnterCount + (show ? 1 : -1));
        if (upToEnterMark)
            upToEnterMark.SetActive(upToEnterCount > 0);
    }
}
