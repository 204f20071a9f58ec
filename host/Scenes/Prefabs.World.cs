// The world item prefabs chunks instantiate for the items they place (generated decorations, placed and loaded items):
// for each Misc of the item database without one, a WorldItem whose misc points back to the item, its sprite as first
// child, registered under "Prefabs/Items/<item name>". Built apart from the scene's reference filling, like the entities.
using UnityEngine;

namespace GameHostProgram
{
	public static class WorldPrefabs
	{
		/// <summary>Registers the missing prefabs (a path already registered is used as it is) and points the items at them.</summary>
		public static void Register(SceneBuilder b)
		{
			if (b.DryRun) return;
			SceneBuilder own = new SceneBuilder(b.SceneName, b.Game);
			foreach (Item item in ItemDatabase.Instance.items.Values)
			{
				Misc misc = item as Misc;
				if (misc == null || misc.prefab != null) continue;
				string path = "Prefabs/Items/" + misc.itemName;
				GameObject prefab;
				if (!Host.Prefabs.TryGetValue(path, out prefab))
				{
					SceneObject worldItem = own.Prefab(path, "WorldItem").Set("WorldItem", "misc", misc);
					worldItem.Child("Sprite", "SpriteRenderer");
					prefab = worldItem.GameObject;
				}
				misc.prefab = prefab.GetComponent<WorldItem>();
			}
		}
	}
}
