using System.Collections.Generic;
using System.IO;
using RiseQuest;
using UnityEngine;

/// <summary>
/// The player on the world map: a marker standing at a region node, with the save's quests and
/// variables read from playerData.bin so the map can show quest marks and region choices.
/// </summary>
public class WorldMapChar : MonoBehaviour
{
    [HideInInspector] public string regionID;
    [HideInInspector] public string startID;
    [HideInInspector] public string nationName = "";

    private readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    private readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    private readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
    private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
    private readonly Dictionary<string, double> times = new Dictionary<string, double>();
    private readonly List<QuestStatus> quests = new List<QuestStatus>();

    private string path;
    // Where the second copy of region and start ID lies in the file, for SaveLocation.
    private long secondLocationStart, secondLocationEnd;

    /// <summary>
    /// Reads the save in the layout MainMenuManager.SaveChar writes; the progress section follows
    /// from version 7 on (see PlayerCharacter).
    /// </summary>
    public void Load(string path)
    {
        this.path = path;
        using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
        using (BinaryReader r = new BinaryReader(fs))
        {
            int version = r.ReadInt32();
            r.ReadBoolean();
            Gender gender = (Gender)r.ReadByte();
            regionID = r.ReadString();
            startID = r.ReadString();

            fs.Position = 128;
            r.ReadBoolean();
            r.ReadString();
            r.ReadString();
            r.ReadByte();
            r.ReadString();
            r.ReadDouble();
            r.ReadByte();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadByte();
            if (gender == Gender.Male)
            {
                r.ReadInt32();
                r.ReadByte();
            }

            // Inventory: 8 equipment slots and 20 hotbar slots, then the counted bag and quest
            // slots and the selected slot byte (Inventory.SaveDefaultInventory).
            for (int i = 0; i < 28; i++)
                ItemSlot.LoadFromStreamOnlyItem(r);
            for (int n = 0; n < 2; n++)
            {
                int count = r.ReadInt32();
                for (int i = 0; i < count; i++)
                    ItemSlot.LoadFromStreamOnlyItem(r);
            }
            r.ReadByte();

            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadInt32();
            r.ReadSingle();
            r.ReadByte();
            r.ReadInt32();
            r.ReadString();

            secondLocationStart = fs.Position;
            regionID = r.ReadString();
            startID = r.ReadString();
            secondLocationEnd = fs.Position;

            r.ReadBoolean();
            r.ReadBoolean();
            for (int i = 0; i < 8; i++)
                r.ReadInt32();

            if (version >= 7)
            {
                Age age;
                PlayerCharacter.ReadProgress(r, out nationName, out age, ints, floats, bools, strings, times, quests);
            }
        }
    }

    /// <summary>Writes a new region and start ID into both places of the save.</summary>
    public void SaveLocation(string region, string start)
    {
        regionID = region;
        startID = start;
        byte[] old = File.ReadAllBytes(path);
        using (MemoryStream ms = new MemoryStream(old.Length + 64))
        using (BinaryWriter w = new BinaryWriter(ms))
        using (BinaryReader r = new BinaryReader(new MemoryStream(old)))
        {
            // version, prefab flag, gender
            w.Write(r.ReadBytes(6));
            r.ReadString();
            r.ReadString();
            w.Write(region);
            w.Write(start);
            // health, hunger
            w.Write(r.ReadBytes(8));
            ms.SetLength(128);
            ms.Position = 128;
            w.Write(old, 128, (int)(secondLocationStart - 128));
            w.Write(region);
            w.Write(start);
            w.Write(old, (int)secondLocationEnd, (int)(old.Length - secondLocationEnd));
            w.Flush();
            File.WriteAllBytes(path, ms.ToArray());
        }
    }

    public bool GetBool(string key, bool defaultValue)
    {
        bool value;
        return bools.TryGetValue(key, out value) ? value : defaultValue;
    }

    public bool HasQuest(string questID)
    {
        return GetQuest(questID) != null;
    }

    public QuestStatus GetQuest(string questID)
    {
        for (int i = 0; i < quests.Count; i++)
        {
            if (quests[i].questID == questID)
                return quests[i];
        }
        return null;
    }

    /// <summary>Current stage ID, "Completed" for a finished quest, "" for one never taken.</summary>
    public string GetQuestStage(string questID)
    {
        QuestStatus quest = GetQuest(questID);
        return quest != null ? quest.currentStageID : "";
    }
}
