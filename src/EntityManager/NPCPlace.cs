/*
 * Pairs an NPC's saved data with a grid position.
 */
namespace EntityManager { 
	public struct NPCPlace {
		public NPCData npcData;
		public Vector2i position;

		public NPCPlace(NPCData npcData, Vector2i position) {
			this.npcData = npcData;
			this.position = position;
		}
	}
}
