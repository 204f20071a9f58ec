/*
 * Dialogue node with a white default transition color. Its export writes only its id, its
 * transition count and each transition's target id, without the base node's export data.
 */
using UnityEngine;

using System.IO;
using System.Linq;
using RiseUtils;

namespace RiseTalkEditor
{
    public class RandomNode : Node {
        public Color color = Color.white;

        public override Color TransitionColor()
        {
            return color;
        }

        public override void SerializeRTBD(BinaryWriter writer)
        {
            writer.Write(id);

            writer.Write(transitions.Count);
            foreach (NodeTransition transition in transitions) {
                writer.Write(transition.To.id);
            }
        }
    }
}
