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
			{ "Workbench", "CraftingTable" }, { "CityFlag", "CityFlag" }, { "Stockpile", "Stockpile" } };

		/// <summary>
		/// Registers the prefabs (once, in place of any plain world item prefab made for these items before) and points
		/// each building's item and prefab at each other. The workbench crafts the given recipes.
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
					if (Buildings[i, 1] == "Cooker" || Buildings[i, 1] == "Dryer")
						prefab.Set(Buildings[i, 1], "worldItem", prefab);
					prefab.Set("Chest", "size", 16);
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
			Host.Prefabs["Prefabs/Items/Workbench"].GetComponent<CraftingTable>().items = recipes;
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
