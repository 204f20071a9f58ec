/*
 * Saves and loads the editor project as one binary file: an int version, then the categories, then
 * the quests. Load must read the fields in exactly the order Save writes them, because the format
 * holds no field markers.
 */
using System.Collections.Generic;
using System.IO;

namespace RiseQuestEditor {
    public class RQDSerializer {
        public const int version = 1;

        public void Save(string path) {
            using(FileStream stream = new FileStream(path, FileMode.Create))
            using(BinaryWriter writer = new BinaryWriter(stream)) {
                writer.Write(version);
                SerializeCategories(QuestManager.Instance.categoriesPanel.categories, writer);
                SerializeQuests(QuestList.Instance.quests, writer);
            }
        }

        public void Load(string path) {
            using(FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using(BinaryReader reader = new BinaryReader(stream)) {
                // Reads the leading version int so that the reader is positioned at the category
                // count.
                int v = reader.ReadInt32();
                DeserializeCategories(reader);
                DeserializeQuests(reader);
            }
        }

        void SerializeCategories(List<Category> categories, BinaryWriter writer) {
            writer.Write(categories.Count);
            foreach(Category category in categories) {
                // BinaryWriter puts the string's length before it, and ReadString uses that
                // length. The color is stored as three bytes r, g and b, with no alpha.
                writer.Write(category.Name);
                UnityEngine.Color32 color = category.Color;
                writer.Write(color.r);
                writer.Write(color.g);
                writer.Write(color.b);
            }
        }

        void DeserializeCategories(BinaryReader reader) {
            int count = reader.ReadInt32();
            for(int i = 0; i < count; i++) {
                // Loaded categories are added to the panel rather than replacing what it holds.
                // Alpha is set to 255 because it is not stored.
                Category category = QuestManager.Instance.categoriesPanel.AddCategory();
                category.Name = reader.ReadString();
                category.Color = new UnityEngine.Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
            }
        }

        void SerializeQuests(List<Quest> quests, BinaryWriter writer) {
            writer.Write(quests.Count);
            foreach(Quest quest in quests) {
                quest.SerializeRQD(writer);
            }
        }

        void DeserializeQuests(BinaryReader reader) {
            int count = reader.ReadInt32();
            for(int i = 0; i < count; i++) {
                // Each quest is created in the list first and then fills itself from the stream.
                QuestList.Instance.CreateQuest().DeserializeRQD(reader);
            }
        }
    }
}
