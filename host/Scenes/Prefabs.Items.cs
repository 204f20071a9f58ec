// The building prefabs the placeable items name in their "prefab" field (Prefabs/Items/<item name>): a WorldItem whose
// misc is that item, the sprite child WorldItem.Side mirrors (child 0), and the building's own component. Built apart
// from the scene's reference filling, like the entity prefabs: a reference the prefab does not set (the window a
// building has open) stays null, while its strings, lists and [Serializable] fields get their serializer defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameHostProgram
{
	public static class ItemPrefabs
	{
		// Item name, building component.
		static readonly string[,] Buildings = {
			{ "Campfire", "Cooker" }, { "DryingRack", "Dryer" }, { "WoodenChest", "Chest" },
			{ "Workbench", "CraftingTable" }, { "CityFlag", "CityFlag" }, { "Stockpile", "Stockpile" }, { "Bed", "Bed" },
			{ "Chair", "Chair" }, { "Heater", "Heater" }, { "Clock", "Clock" }, { "WorkSpot", "AssignSpot" }, { "Door", "Door" } };

		// What the workbench crafts: made only there, not by hand.
		static readonly string[] WorkbenchRecipes = { "StoneSpear", "WoodenChest", "Bed", "Chair", "Heater", "Clock", "WorkSpot", "Door" };

		/// <summary>
		/// Registers the prefabs (once, in place of any plain world item prefab made for these items before) and points
		/// each building's item and prefab at each other. The workbench's own recipes move from the given recipes (the
		/// hand-craft list) to the workbench.
		/// </summary>
		public static void Register(SceneBuilder b, List<Item> recipes)
		{
			GameObject campfire;
			if (!Host.Prefabs.TryGetValue("Prefabs/Items/Campfire", out campfire) || campfire.GetComponent<Cooker>() == null)
			{
				SceneBuilder own = new SceneBuilder(b.SceneName, b.Game, b.DryRun);
				for (int i = 0; i < Buildings.GetLength(0); i++)
				{
					SceneObject prefab = own.Prefab("Prefabs/Items/" + Buildings[i, 0], "WorldItem", Buildings[i, 1]);
					prefab.Child("Sprite", "SpriteRenderer");
					if (Buildings[i, 1] == "Cooker" || Buildings[i, 1] == "Dryer" || Buildings[i, 1] == "Heater")
						prefab.Set(Buildings[i, 1], "worldItem", prefab);
					prefab.Set("Chest", "size", 16);
					// The sitter sits half a block in from the side it faces; the bed takes a worker's home, the work spot a
					// farmer's work (one work point).
					prefab.Set("Chair", "leftSitPosition", new Vector2(0.5f, 0.25f)).Set("Chair", "rightSitPosition", new Vector2(0f, 0.25f));
					if (Buildings[i, 1] == "Bed")
						prefab.Add("AssignSpot").Set("AssignSpot", "type", "Bed");
					if (Buildings[i, 1] == "AssignSpot")
						prefab.Set("AssignSpot", "allowedJob", "Farmer").Set("AssignSpot", "wp", (byte)1);
					if (Buildings[i, 1] == "AssignSpot" || Buildings[i, 1] == "Bed")
						prefab.Set("AssignSpot", "assignIcon", prefab.Child("AssignIcon", "SpriteRenderer").At(0.25f, 1f))
							.Set("AssignSpot", "villagerAssigned", Resources.Load<Sprite>("Icons/VillagerAssigned"))
							.Set("AssignSpot", "villagerNotAssigned", Resources.Load<Sprite>("Icons/VillagerNotAssigned"))
							.Set("AssignSpot", "windowOffset", new Vector2(0f, 2f));
					// A closed door is a wall of terrain four blocks high, its shadow drawn on it.
					if (Buildings[i, 1] == "Door")
						prefab.Set("Door", "col", prefab.Child("Collider", "BoxCollider2D").Layer("Terrain").At(0.25f, 1f).Set("BoxCollider2D", "size", new Vector2(0.5f, 2f)))
							.Set("Door", "shadowRenderer", prefab.Child("Shadow", "MeshRenderer")).Child("Skeleton", "SkeletonAnimation");
				}
				foreach (GameObject root in own.Created)
					foreach (Component c in root.GetComponents<Component>())
						if (c.GetType().Assembly == own.Game)
							Defaults(c);
				foreach (string missing in own.Missing) b.Missing.Add(missing);
			}
			if (b.DryRun) return;
			for (int i = 0; i < Buildings.GetLength(0); i++)
			{
				WorldItem worldItem = Host.Prefabs["Prefabs/Items/" + Buildings[i, 0]].GetComponent<WorldItem>();
				Misc misc = Resources.Load<Misc>("Database/Items/" + Buildings[i, 0]);
				worldItem.misc = misc;
				if (misc != null)
					misc.prefab = worldItem;
			}
			List<Item> workbench = new List<Item>();
			foreach (string name in WorkbenchRecipes)
				workbench.Add(ItemDatabase.Instance.GetItem(name));
			recipes.RemoveAll(workbench.Contains);
			Host.Prefabs["Prefabs/Items/Workbench"].GetComponent<CraftingTable>().items = workbench;
		}

		static void Defaults(object target)
		{
			foreach (FieldInfo f in SceneBuilder.SerializedFields(target.GetType()))
			{
				Type t = f.FieldType;
				if (typeof(Object).IsAssignableFrom(t) || f.GetValue(target) != null) continue;
				if (t == typeof(string)) f.SetValue(target, "");
				else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
				else if (typeof(IList).IsAssignableFrom(t) || (!t.IsValueType && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false)))
				{
					object value;
					try { value = System.Activator.CreateInstance(t, true); }
					catch (MissingMethodException) { value = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t); }
					f.SetValue(target, value);
				}
			}
		}
	}
}
