using System.IO;

namespace RiseTalk
{
    /// <summary>
    /// A line said by one actor. The text comes from the language file under "node&lt;id&gt;".
    /// </summary>
    public class RT_TextNode : RT_Node
    {
        public string actorName;

        public string Text
        {
            get
            {
                return dialogue.textData["node" + id].ToString();
            }
        }

        /// <summary>
        /// The base fields come first and the actor name last, as TextNode.SerializeRTBD writes
        /// them.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            actorName = reader.ReadString();
        }

        /// <summary>
        /// The dialogue stops here until the player continues.
        /// </summary>
        public override bool AutoAdvance { get { return false; } }
    }
}
