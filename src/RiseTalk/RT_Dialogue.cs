using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RiseTalk
{
    /// <summary>
    /// Holds the nodes by id and walks them. currentIndex is -1 before Start and after the end.
    /// </summary>
    public class RT_Dialogue
    {
        public int version;
        public List<string> actors = new List<string>();
        private Dictionary<int, RT_Node> nodes = new Dictionary<int, RT_Node>();
        public JObject textData;
        public delegate void EventDelegate(string name);
        public event EventDelegate EventNode;
        private int currentIndex = -1;
        /// <summary>
        /// Stays 0 unless a StartNode is read, and Clear doesn't reset it. A file without a
        /// StartNode therefore keeps the earlier value.
        /// </summary>
        private int startIndex = 0;
        public void OnEventNode(string name)
        {
            // The null check makes raising an event with no subscribers a no-op.
            if (EventNode != null)
            {
                EventNode.Invoke(name);
            }
        }
        /// <summary>
        /// Gets a string value from player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be got.</param>
        /// <returns>String of the value with the key.</returns>
        public virtual string GetString(string key)
        {
            return GameManager.Instance.player.GetString(key, "");
        }
        /// <summary>
        /// Gets an int value from player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be got.</param>
        /// <returns>Int of the value with the key.</returns>
        public virtual int GetInt(string key)
        {
            return GameManager.Instance.player.GetInt(key, 0);
        }
        /// <summary>
        /// Gets a float value from player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be got.</param>
        /// <returns>Float of the value with the key.</returns>
        public virtual float GetFloat(string key)
        {
            return GameManager.Instance.player.GetFloat(key, 0);
        }
        /// <summary>
        /// Gets a bool value from player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be got.</param>
        /// <returns>Bool of the value with the key.</returns>
        public virtual bool GetBool(string key)
        {
            return GameManager.Instance.player.GetBool(key, false);
        }
        /// <summary>
        /// Gets a time value from player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be got.</param>
        /// <returns>Time of the value with the key.</returns>
        public virtual double GetTime(string key)
        {
            // A missing key gives double.MaxValue, unlike the zero or false defaults of the other
            // getters.
            return GameManager.Instance.player.GetTime(key, double.MaxValue);
        }
        /// <summary>
        /// Sets a string value in the player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be set.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetString(string key, string value)
        {
            GameManager.Instance.player.SetString(key, value);
        }
        /// <summary>
        /// Sets an int value in the player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be set.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetInt(string key, int value)
        {
            GameManager.Instance.player.SetInt(key, value);
        }
        /// <summary>
        /// Sets a float value in the player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be set.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetFloat(string key, float value)
        {
            GameManager.Instance.player.SetFloat(key, value);
        }
        /// <summary>
        /// Sets a bool value in the player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be set.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetBool(string key, bool value)
        {
            GameManager.Instance.player.SetBool(key, value);
        }
        /// <summary>
        /// Sets a time value in the player dictionary, it different for each game.
        /// </summary>
        /// <param name="key">Key of the value to be set.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetTime(string key, double value)
        {
            GameManager.Instance.player.SetTime(key, value);
        }
        /// <summary>
        /// Sets a time value in the player dictionary, it different for each game.
        /// This functions doesn't add the additively and the time bonus to the value.
        /// </summary>
        /// <param name="key">Key of the value to be set.</param>
        /// <param name="value">Value to be set.</param>
        public virtual void SetTimePure(string key, double value)
        {
            GameManager.Instance.player.SetTimePure(key, value);
        }
        /// <summary>
        /// This is the folder name under Lang. It must be set before Load to take effect.
        /// </summary>
        public string currentLanguage = "en";
        /// <summary>
        /// Starts the dialogue from the beginning.
        /// </summary>
        public void Start()
        {
            // An id missing from nodes, for example before Load, throws KeyNotFoundException. The
            // start node runs, and if it auto-advances the walk continues at once.
            currentIndex = startIndex;
            nodes[currentIndex].Execute();
            if (nodes[currentIndex].AutoAdvance)
            {
                Continue();
            }
        }
        /// <summary>
        /// Tells the dialogue to advance to the next node.
        /// </summary>
        public void Continue()
        {
            // check if dialogue was finished
            if (currentIndex == -1)
            {
                return;
            }
            // Always moves at least one node, running Execute on each node entered. It stops at
            // the first node that doesn't auto-advance, or at -1. A transition to an id not in
            // nodes throws.
            do
            {
                // get next node index
                currentIndex = nodes[currentIndex].GetNextNode();
                // check if the dialogue was finished
                if (currentIndex == -1)
                {
                    return;
                }
                // execute the node
                nodes[currentIndex].Execute();
            } while (nodes[currentIndex].AutoAdvance);
        }
        /// <summary>
        /// Tells the dialogue to advance at a branch responding to the choice.
        /// </summary>
        public void Continue(int choice)
        {
            // check if dialogue was finished
            if (currentIndex == -1)
            {
                return;
            }
            // get next node index
            currentIndex = (nodes[currentIndex] as RT_ChoiceNode).GetNextNode(choice);
            // check if the dialogue was finished
            if (currentIndex == -1)
            {
                return;
            }
            // execute the node
            nodes[currentIndex].Execute();
            // automatically advance the dialogue at autonomously executing nodes
            while (nodes[currentIndex].AutoAdvance)
            {
                currentIndex = nodes[currentIndex].GetNextNode();
                // check if the dialogue was finished
                if (currentIndex == -1)
                {
                    return;
                }
                nodes[currentIndex].Execute();
            }
        }
        /// <summary>
        /// Gives you the current node.
        /// </summary>
        /// <returns>Current node</returns>
        public RT_Node GetCurrentNode()
        {
            if (currentIndex == -1)
            {
                return null;
            }
            return nodes[currentIndex];
        }
        /// <summary>
        /// Loads a dialogue
        /// </summary>
        /// <param name="dialogueName">Dialogie name file without the extension.</param>
        /// <returns>Returns true if succed</returns>
        public bool Load(string dialogueName)
        {
            // Clearing first keeps a reload from adding duplicate ids. textData isn't reset, so
            // when Load returns false it still holds its earlier value.
            Clear();
            // loading dialogue
            string path = Path.Combine(Application.streamingAssetsPath, dialogueName + ".rtbd");
            // A missing .rtbd throws rather than returning false. The version is read first and
            // passed to every node so each can pick its layout, then actors and then nodes in file
            // order.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // deserialize version
                    version = reader.ReadInt32();
                    DeserializeActors(reader);
                    DeserializeNodes(reader);
                }
            }

            // loading actual language
            path = Path.Combine(Application.streamingAssetsPath, "Lang", currentLanguage, dialogueName + ".json");
            // Tries the current language first, then "en". If neither exists, false is returned
            // with the binary data already loaded.
            if (!File.Exists(path))
            {
                path = Path.Combine(Application.streamingAssetsPath, "Lang", "en", dialogueName + ".json");
                if (!File.Exists(path))
                {
                    return false;
                }
            }
            using (StreamReader reader = new StreamReader(path))
            {
                using (JsonReader jsonReader = new JsonTextReader(reader))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    textData = serializer.Deserialize<JObject>(jsonReader);
                }
            }
            // loading successful
            return true;
        }
        private void DeserializeActors(BinaryReader reader)
        {
            int n = reader.ReadInt32();
            for (int i = 0; i < n; i++)
            {
                actors.Add(reader.ReadString());
            }
        }
        /// <summary>
        /// Dictionary.Add throws on a duplicate node id, so ids must be unique within a file.
        /// </summary>
        private void DeserializeNodes(BinaryReader reader)
        {
            // number of nodes
            int n = reader.ReadInt32();
            // deserialize nodes
            for (int i = 0; i < n; i++)
            {
                // get node type
                string nodeType = reader.ReadString();
                // create node depending on type
                RT_Node node;
                // The type string picks the class, and each class reads its own layout. Names not
                // listed, including "StartNode", become a plain RT_Node.
                switch (nodeType)
                {
                    case "TextNode":
                        node = new RT_TextNode();
                        break;
                    case "ChoiceNode":
                        node = new RT_ChoiceNode();
                        break;
                    case "RandomNode":
                        node = new RT_RandomNode();
                        break;
                    case "VariableNode":
                        node = new RT_VariableNode();
                        break;
                    case "ConditionNode":
                        node = new RT_ConditionNode();
                        break;
                    case "QuestNode":
                        node = new RT_Quest();
                        break;
                    case "TechNode":
                        node = new RT_Tech();
                        break;
                    case "CodeNode":
                        node = new RT_CodeNode();
                        break;
                    default:
                        node = new RT_Node();
                        break;
                }
                // set node dialogue
                node.dialogue = this;
                // deserialize node
                node.Deserialize(reader, version);
                // add node to dictionary
                nodes.Add(node.id, node);
                // store if it's the start node
                if (nodeType == "StartNode")
                {
                    // This is checked after Deserialize so the id is known. If several StartNodes
                    // exist, the last one wins.
                    startIndex = node.id;
                }
            }
        }
        /// <summary>
        /// version, startIndex and textData are left unchanged.
        /// </summary>
        public void Clear()
        {
            nodes.Clear();
            actors.Clear();
            currentIndex = -1;
        }
    }
}
