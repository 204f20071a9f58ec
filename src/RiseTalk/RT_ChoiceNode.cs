/*
 * Holds a dialogue branch point whose choices each carry an optional target node id, read from the
 * binary dialogue stream, with choice labels looked up in the dialogue's text data by node id and
 * choice position. Because AutoAdvance is false, the dialogue's advancing loops stop on this node
 * and the caller picks a branch through Continue(int), which calls GetNextNode(int).
 */
using System.IO;
using RiseUtils;

namespace RiseTalk
{
    public class RT_ChoiceNode : RT_Node
    {
        public string actorName;
        public RT_Choice[] choices;

        public string[] ChoicesAsString()
        {
            string[] s = new string[choices.Length];
            for (int i = 0; i < choices.Length; i++)
            {
                // Keys are built from the node id and the choice position, so the third choice of
                // node 7 is read from textData["node7"]["choice2"].
                s[i] = dialogue.textData["node" + id]["choice" + i].ToString();
            }
            return s;
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            id = reader.ReadInt32();
            actorName = reader.ReadString();
            // number of choices
            int n = reader.ReadInt32();
            // deserialize choices
            choices = new RT_Choice[n];
            for (int i = 0; i < n; i++)
            {
                RT_Choice choice = default(RT_Choice);
                if (version == 1)
                {
                    // Version 1 streams carry an extra string per choice, which is read and
                    // discarded so the following fields are read from the right position.
                    reader.ReadString();
                }
                choice.haveTransition = reader.ReadBoolean();
                if (choice.haveTransition)
                {
                    choice.transition = reader.ReadInt32();
                }
                else
                {
                    // -1 marks a choice with no target, and the dialogue treats -1 as the end.
                    choice.transition = -1;
                }
                choices[i] = choice;
            }
            // number of parameters
            n = reader.ReadInt32();
            // deserialize parameters
            parameters = new StringTuple[n];
            for (int i = 0; i < n; i++)
            {
                parameters[i] = new StringTuple(reader.ReadString(), reader.ReadString());
            }
        }

        public int GetNextNode(int choice)
        {
            return choices[choice].transition;
        }

        public override int GetNextNode()
        {
            return choices[0].transition;
        }
        
        public override bool AutoAdvance { get { return false; } }
    }
}
