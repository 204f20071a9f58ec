/*
 * Writes all quests to quests.rqbd in the given folder as an int version, an int quest count and
 * each quest's own binary form. It then writes one indented quests.json per language under Lang,
 * in a folder named by that language's code.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;

namespace RiseQuestEditor {
    public class RQBDSerializer {
        public const int version = 2;

        public void Save(string path) {
            List<Quest> quests = QuestList.Instance.quests;

            using(FileStream stream = new FileStream(Path.Combine(path, "quests.rqbd"), FileMode.Create)) {
                using(BinaryWriter writer = new BinaryWriter(stream)) {
                    writer.Write(version);

                    writer.Write(quests.Count);
                    for(int i = 0; i < quests.Count; i++) {
                        quests[i].SerializeRQBD(writer);
                    }
                }
            }

            // The language list comes from the first quest's nameData keys, so when there are no
            // quests no language files are written.
            string[] languages = new string[0];
            if(quests.Count > 0) {
                languages = new string[quests[0].nameData.Keys.Count];
                quests[0].nameData.Keys.CopyTo(languages, 0);
            }

            foreach(string lang in languages) {
                string p = Path.Combine(path, "Lang", LanguageManager.Instance.GetLanguageCodeByName(lang));
                Directory.CreateDirectory(p);

                // One JObject per language collects the text of every quest before it is written
                // out.
                JObject jobject = new JObject();
                for(int q = 0; q < quests.Count; q++) {
                    quests[q].SerializeLangData(jobject, lang);
                }

                using(StreamWriter file = File.CreateText(Path.Combine(p, "quests.json")))
                using(JsonTextWriter writer = new JsonTextWriter(file)) {
                    writer.Formatting = Formatting.Indented;
                    jobject.WriteTo(writer);
                }
            }
        }
    }
}
