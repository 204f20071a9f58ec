/*
 * Saves and loads the editor's project file in this exact order: version, actors with colors,
 * variables, nodes, then transitions. Actors come before nodes because text nodes look their actor
 * up by name while loading. Transitions come last and are rebuilt from the node ids saved with
 * them. The version read on load is kept in the static loadedVersion so node Deserialize methods
 * can branch on older layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RiseUtils;

namespace RiseTalkEditor
{
    public class RTDSerializer
    {
        public const int version = 4;
        /// <summary>
        /// Set at the start of Load and kept afterwards, so it holds the version of the last file
        /// loaded.
        /// </summary>
        public static int loadedVersion;

        //Write serialized data to file
        public void Save(string path) {
            using FileStream stream = new FileStream(path, FileMode.Create);
            using BinaryWriter writer = new BinaryWriter(stream);

            //Version number
            writer.Write(version);

            SerializeActors(DialogueManager.Instance.actorsPanel.actors, writer);
            SerializeVariables(RiseUtilsManager.Instance.variablesPanel.variables, writer);
            SerializeNodes(DialogueManager.Instance.nodes, writer);
            SerializeTransitions(DialogueManager.Instance.nodes, writer);
        }

        public void Load(string path) {
            using FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
            using BinaryReader reader = new BinaryReader(stream);

            loadedVersion = reader.ReadInt32();
            DeserializeActors(reader);
            DeserializeVariables(reader);
            DeserializeNodes(reader);
            DeserializeTransitions(reader);
        }

        void SerializeActors(List<Actor> actors, BinaryWriter writer) {
            writer.Write(actors.Count);
            foreach (Actor a in actors) {
                writer.Write(a.Name);
                // Only RGB is stored, as three bytes. Alpha is restored as 255 on load.
                UnityEngine.Color32 col = a.Color;
                writer.Write(col.r);
                writer.Write(col.g);
                writer.Write(col.b);
            }
        }

        void DeserializeActors(BinaryReader reader) {
            int actorCount = reader.ReadInt32();
            for (int i = 0; i < actorCount; i++) {
                // AddActor creates the actor in the panel first, and its name and color are then
                // filled in from the file.
                Actor actor = DialogueManager.Instance.actorsPanel.AddActor();
                actor.Name = reader.ReadString();
                actor.Color = new UnityEngine.Color32 {
                    r = reader.ReadByte(),
                    g = reader.ReadByte(),
                    b = reader.ReadByte(),
                    a = 255
                };
            }
        }

        void SerializeVariables(List<Variable> variables, BinaryWriter writer) {
            writer.Write(variables.Count);
            foreach (Variable v in variables) {
                writer.Write(v.Name);
                // The type is stored as one byte, so its value must fit in 0 to 255. It is read
                // back by the cast in DeserializeVariables.
                writer.Write((byte)v.Type);
            }
        }

        void DeserializeVariables(BinaryReader reader) {
            int variableCount = reader.ReadInt32();
            for (int i = 0; i < variableCount; i++) {
                Variable v = RiseUtilsManager.Instance.variablesPanel.AddVariable();
                v.Name = reader.ReadString();
                v.Type = (Variable.VarType)reader.ReadByte();
                //Has to consume the id on older versions because it's not used anymore
                if (loadedVersion < 3) {
                    reader.ReadString();
                }
            }
        }   

        void SerializeNodes(Dictionary<int, Node> nodes, BinaryWriter writer) {
            //Number of nodes
            writer.Write(nodes.Count);
            foreach (Node node in nodes.Values) {
                //Node name and content
                writer.Write(node.GetType().FullName);
                node.SerializeRTD(writer);
            }
        }

        void DeserializeNodes(BinaryReader reader) {
            int nodeCount = reader.ReadInt32();
            for (int nodeIndex = 0; nodeIndex < nodeCount; nodeIndex++) {
                string nodeType = reader.ReadString();
                Type t = Type.GetType(nodeType);
                // The node reads its own fields. Each node's Deserialize must consume exactly what
                // its SerializeRTD wrote, or every later read shifts.
                Node node = DialogueManager.Instance.CreateNode(t);
                node.Deserialize(reader);
            }
        }

        void SerializeTransitions(Dictionary<int, Node> nodes, BinaryWriter writer) {
            // The count is written up front, so all transitions are summed before any is written.
            int count = 0;
            foreach (Node n in nodes.Values) {
                count += n.transitions.Count;
            }

            writer.Write(count);

            foreach (Node n in nodes.Values) {
                foreach (NodeTransition t in n.transitions) {
                    writer.Write(t.From.id);
                    writer.Write(t.To.id);
                    writer.Write(t.IsFailure);
                    // Layout per transition: from id, to id, failure flag, choice flag, then the
                    // choice's index in the source's list when the choice flag is true.
                    if (t.From is ChoiceNode) {
                        writer.Write(true);
                        int choice = (t.From as ChoiceNode).choices.IndexOf(t.Choice);
                        writer.Write(choice);
                    }
                    else {
                        writer.Write(false);
                    }
                }
            }
        }

        void DeserializeTransitions(BinaryReader reader) {
            int transitionCount = reader.ReadInt32();
            for (int transitionIndex = 0; transitionIndex < transitionCount; transitionIndex++) {
                int startID = reader.ReadInt32();
                int endID = reader.ReadInt32();
                bool isFailure = false;
                if (loadedVersion >= 2) //Previous versions didn't save this
                {
                    isFailure = reader.ReadBoolean();
                }

                // For choice transitions, the failure flag read above is not passed on, and the
                // transition is rebuilt from the choice index.
                if (reader.ReadBoolean()) //Is choice node
                {
                    int transitionIndexOut = reader.ReadInt32();
                    DialogueManager.Instance.CreateChoiceTransition(startID, endID, transitionIndexOut);
                }
                else {
                    DialogueManager.Instance.CreateTransition(startID, endID, isFailure);
                }
            }
        }
    }
}
