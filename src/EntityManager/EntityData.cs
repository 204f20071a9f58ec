/*
 * Asset describing one kind of entity: its id and name, its prefab and Spine skeleton, its stats
 * and size, its spawn tuning, faction and appearance choices, and the drop, dialogue, job and
 * equipment tables that spawning and dropping code read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	[System.Serializable]
	public class EntityData : ScriptableObject
	{
		public int id;
		public string entityName;
		public Sprite icon;

		public Entity prefab;
		public Spine.Unity.SkeletonDataAsset asset;
		public int hp = 100;

		public int defense;
		public bool flyer;

		public int width;
		public int height;
		public int jumpHeight;

		public int density = 1;
		public int distanceToStart = 5;

		public TypeNPC type;
		public Faction faction;

		public string actorName;
		public Gender gender;

		public List<int> faces;
		public List<int> hairs;
		public List<SpineCharacter.HairColor> hairColors;
		public List<int> facialHairs;
		public List<SpineCharacter.SkinColor> skins;

		public List<Drop> drops = new List<Drop>();
		public List<string> dialogues = new List<string>();
		public List<JobChance> possibleJobs = new List<JobChance>();
		public List<ArmorSet> armorSets = new List<ArmorSet>();
		public List<WeaponSet> weaponSets = new List<WeaponSet>();

		public void PreloadData()
		{
			// Unity's object truth test is false for an unassigned or destroyed asset, so skeleton
			// data is loaded now only when an asset exists.
			if (asset)
				asset.GetSkeletonData(false);
		}
	}
}
