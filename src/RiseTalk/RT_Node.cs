using System.IO;
using RiseUtils;

namespace RiseTalk
{
    /// <summary>
    /// A node of an exported dialogue. The plain node (the start node) does nothing when run and
    /// goes on through its one link.
    /// </summary>
    public class RT_Node
    {
        public int id;
        public RT_Dialogue dialogue;
        public StringTuple[] parameters = new StringTuple[0];
        public int[] transitions = new int[0];

        public virtual void Execute()
        {
        }

        /// <summary>
        /// Reads what the editor's Node.SerializeRTBD writes: id, a link flag (1 or 0) followed by
        /// the target id when set, then the parameter count and key/value pairs.
        /// </summary>
        public virtual void Deserialize(BinaryReader reader, int version)
        {
            id = reader.ReadInt32();
            if (reader.ReadInt32() == 1)
            {
                transitions = new int[] { reader.ReadInt32() };
            }
            else
            {
                transitions = new int[0];
            }
            int n = reader.ReadInt32();
            parameters = new StringTuple[n];
            for (int i = 0; i < n; i++)
            {
                parameters[i] = new StringTuple(reader.ReadString(), reader.ReadString());
            }
        }

        /// <summary>
        /// The id of the node that follows, or -1 when this node has no link and the dialogue
        /// ends here.
        /// </summary>
        public virtual int GetNextNode()
        {
            if (transitions.Length > 0)
            {
                return transitions[0];
            }
            return -1;
        }

        /// <summary>
        /// True for nodes the dialogue runs through without waiting for the player.
        /// </summary>
        public virtual bool AutoAdvance { get { return true; } }

        public bool TryGetParameter(string key, out string value)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                if (parameters[i].key == key)
                {
                    value = parameters[i].value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public bool ContainsParameter(string key)
        {
            return TryGetParameter(key, out string value);
        }
    }
}
