using System.IO;
using UnityEngine;

namespace RiseTalk
{
    /// <summary>
    /// Gives the player a technology, named by its id or by its name.
    /// </summary>
    public class RT_Tech : RT_Node
    {
        public string techID;

        public override void Execute()
        {
            Technology technology;
            if (int.TryParse(techID, out int id))
            {
                technology = TechnologyDatabase.Instance.Get(id);
            }
            else
            {
                technology = TechnologyDatabase.Instance.Get(techID);
            }
            if (technology != null)
            {
                GameManager.Instance.player.AddTechnology(technology);
            }
            else
            {
                Debug.LogError("TechNode: Invalid technology: " + techID);
            }
        }

        /// <summary>
        /// Reads TechNode.SerializeRTBD: the base fields, then the technology id.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            techID = reader.ReadString();
        }
    }
}
