using System.IO;
using UnityEngine;

namespace RiseTalk
{
    /// <summary>
    /// Goes on through one of its links, picked at random each time the node runs.
    /// </summary>
    public class RT_RandomNode : RT_Node
    {
        private int next = -1;

        public override void Execute()
        {
            if (transitions.Length > 0)
            {
                next = transitions[Random.Range(0, transitions.Length)];
            }
            else
            {
                next = -1;
            }
        }

        public override int GetNextNode()
        {
            return next;
        }

        /// <summary>
        /// RandomNode.SerializeRTBD writes only the id, the link count and the target ids; there
        /// are no parameters.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            id = reader.ReadInt32();
            int n = reader.ReadInt32();
            transitions = new int[n];
            for (int i = 0; i < n; i++)
            {
                transitions[i] = reader.ReadInt32();
            }
        }
    }
}
