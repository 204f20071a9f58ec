// The world item prefabs chunks instantiate for the items they place (generated decorations, placed and loaded items):
// for each Misc of the item database without one, a WorldItem whose misc points back to the item, its sprite as first
// child, registered under "Prefabs/Items/<item name>"; a tree's carries its tree parts instead. Built apart from the scene's
// reference filling, like the entities.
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
					if (System.Array.IndexOf(Trees, misc.itemName) >= 0)
						Tree(b, worldItem, misc.itemName == "AppleTree", misc.itemName.StartsWith("Cave"));
					else
						worldItem.Child("Sprite", "SpriteRenderer");
					prefab = worldItem.GameObject;
				}
				misc.prefab = prefab.GetComponent<WorldItem>();
			}
		}

		// The trees: those a player plants or places and those Grasslands' generation places in its caves.
		static readonly string[] Trees = { "Tree", "AppleTree", "CaveTree1", "CaveTree2" };

		/// <summary>
		/// A tree: chopped by damage, it falls when it dies (a body two units high, off until then) and its drops come
		/// out along the trunk; the Spine child sways with the wind. A fruit tree's fruit is harvested by interaction. A cave
		/// tree hangs from the ceiling over its one cell: its body and drops are in that cell, below the ceiling.
		/// </summary>
		static void Tree(SceneBuilder scene, SceneObject tree, bool fruit, bool hanging)
		{
			tree.Add("TreeItem", "Rigidbody2D", "BoxCollider2D");
			if (fruit) tree.Add("FruitTree");
			SceneObject spine = tree.Child("Spine", "MeshRenderer", "SkeletonAnimation", "SpineBridgeTree");
			spine.Set("SpineBridgeTree", "tree", tree);
			tree.Set("TreeItem", "worldItem", tree).Set("Rigidbody2D", "simulated", false)
				.Set("BoxCollider2D", "size", new Vector2(0.5f, hanging ? 0.5f : 2f)).Set("BoxCollider2D", "offset", new Vector2(0.25f, hanging ? 0.25f : 1f))
				.Set("TreeItem", "dropSpawnPositions", hanging ? new object[] { new Vector3(0.25f, 0.25f) }
					: new object[] { new Vector3(0.25f, 0.5f), new Vector3(0.25f, 1f), new Vector3(0.25f, 1.5f) })
				.Set("TreeItem", "fallingSound", MenuParts.Sound(scene, "TreeFalling")).Set("TreeItem", "hitGroundSound", MenuParts.Sound(scene, "TreeHitGround"));
		}
	}
}
