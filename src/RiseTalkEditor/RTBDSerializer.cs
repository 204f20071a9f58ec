/*
 * Exports the open dialogue as one binary .rtbd file plus one indented JSON text file per language
 * under Lang/<language code>. The binary file holds the version, the actor names and each node's
 * export data. Save first takes the language list from the first text node, or choice node with at
 * least one choice, that it meets. If there is neither, it posts a message and writes nothing.
 * Node text is kept out of the binary file and gathered into the JSON files through each node's
 * ExtractNodeText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace RiseTalkEditor
{
    public class RTBDSerializer
    {
        /// <summary>
        /// Binary export format version, written first. It is independent of RTDSerializer's
        /// version.
        /// </summary>
        public const int version = 2;

        //Write serialized data to file
        public void Save(string path)
        {
            Dictionary<int, Node> nodes = DialogueManager.Instance.nodes;
            // Take any text node, or choice node, and gets all the languages from it
            string[] languages = new string[0];
            bool valid = false;
            foreach (var n in nodes.Values)
            {
                switch (n)
                {
                    case TextNode node:
                        valid = true;
                        languages = new string[node.data.Keys.Count];
                        node.data.Keys.CopyTo(languages, 0);
                        break;
                    case ChoiceNode node when node.choices.Count > 0:
                        valid = true;
                        languages = new string[node.choices[0].data.Keys.Count];
                        node.choices[0].data.Keys.CopyTo(languages, 0);
                        break;
                }
                // Stops at the first node that yields languages, so other nodes' language sets are
                // not consulted.
                if (valid) break;
            }

            if (!valid)
            {
                MessageManager.Instance.AddMessage("At least one text or choice node is needed to export");
                return;
            }

            // The binary file goes directly in path, and the language files go in subfolders below
            // it.
            using (var stream = new FileStream(path + "/" + DialogueManager.Instance.saveName + ".rtbd", FileMode.Create))
            using (var writer = new BinaryWriter(stream))
            {
                //Version number
                writer.Write(version);
                //Actors and nodes
                SerializeActors(DialogueManager.Instance.actorsPanel.actors, writer);
                SerializeNodes(DialogueManager.Instance.nodes, writer);
            }

            foreach (string language in languages)
            {
                // Make directory
                string languagePath = Path.Combine(path, "Lang", LanguageManager.Instance.GetLanguageCodeByName(language));
                // CreateDirectory also creates missing parent folders and does nothing if the
                // folder already exists.
                Directory.CreateDirectory(languagePath);
                // Create JSON text file
                JObject jsonNode = new JObject();
                ExtractNodesText(DialogueManager.Instance.nodes, jsonNode, language);
                // These using declarations sit inside the loop, so each JSON file is closed at the
                // end of its own iteration.
                using var sw = File.CreateText(Path.Combine(languagePath, DialogueManager.Instance.saveName + ".json"));
                using JsonTextWriter jwriter = new JsonTextWriter(sw);
                jwriter.Formatting = Formatting.Indented;
                jsonNode.WriteTo(jwriter);
            }
        }

        void SerializeActors( List<Actor> actors, BinaryWriter writer) 
        {
            writer.Write(actors.Count);
            foreach (Actor a in actors) 
            {
                //Actor name
                writer.Write(a.Name);
            }
        }

        void SerializeVariables(List<RiseUtils.Variable> variables, BinaryWriter writer) {
            writer.Write(variables.Count);
            foreach (RiseUtils.Variable v in variables) {
                //Name and type
                writer.Write(v.Name);
                writer.Write((int)v.Type);
            }
        }

        void SerializeNodes(Dictionary<int, Node> nodes, BinaryWriter writer) {
            //Number of nodes
            writer.Write(nodes.Count);
            foreach (Node node in nodes.Values) {
                // Writes the short type name, unlike the full name used by the RTD format.
                writer.Write(node.GetType().Name);
                node.SerializeRTBD(writer);
            }
        }

        /// <summary>
        /// Every node adds its own keys to the same object. Nodes with no text for lang add
        /// nothing.
        /// </summary>
        void ExtractNodesText(Dictionary<int, Node> nodes, JObject json, string lang)
        {
            foreach (Node node in nodes.Values)
                node.ExtractNodeText(json, lang);
        }
    }
}
