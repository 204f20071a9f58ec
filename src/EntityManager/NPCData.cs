/*
 * Holds one villager's saved state: equipment, appearance, jobs, assigned work and bed positions,
 * and work-point totals derived from the current job. A new record is rolled at random from an
 * EntityData template, and ValidateToCity later replaces its jobs and name. SaveToStream,
 * LoadFromStream, PassToStream and DiscardFromStream all walk the same field order, so a layout
 * change in one has to be mirrored in the other three. MaxWP must be computed before CurrentWP,
 * because CurrentWP is MaxWP minus the wp already spent on work positions.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager {
	[Serializable]
	public class NPCData
	{
		/// <summary>
		/// Template the NPC was created from; on load it is looked up by the saved ushort id, used
		/// as an index into EntityDatabase.Instance.entities.
		/// </summary>
		public EntityData EntityData {get; private set;}

		public int CityID;

		/// <summary>
		/// Written as the first byte of every record; LoadFromStream reads it back but does not
		/// branch on it.
		/// </summary>
		const byte version = 1;

		[HideInInspector]
		public NPC npc;

		[Header("Equipment")]
		public Armor headEquip;
		public Armor backEquip;
		public Armor chestEquip;
		public Armor pantsEquip;
		public Item mainHand;
		public Item secondHand;

		[Header("Appearance")]
		public int face;
		public int hair;
		public int facialHair;
		public SpineCharacter.HairColor hairColor;
		public SpineCharacter.HairColor facialHairColor;
		public SpineCharacter.SkinColor skinColor;
		public Gender gender;
		public byte happiness;
		public WorkPosition bedPosition;
		public string name = "";
		public List<WorkPosition> workPositions = new List<WorkPosition>();
		public List<JobLevel> jobs = new List<JobLevel>();
		public int MaxWP {get; private set;}
		public int CurrentWP {get; private set;}
		/// <summary>
		/// Index into jobs, or -1 for no job; persisted as an int at the very end of each record.
		/// </summary>
		public int currentJobIndex = -1;

		/// <summary>
		/// Setting a job of Job.None clears the job and every work position. Any other job is
		/// matched by type against jobs, the last match wins, and an unmatched job leaves the index
		/// unchanged. Both work-point totals are recalculated after either branch.
		/// </summary>
		public JobLevel CurrentJob {
			get {
				try {
					if (currentJobIndex==-1)
						return new JobLevel();
					return jobs[currentJobIndex];
				} catch (Exception e) {
					Debug.LogError("Error. CurrentJobIndex: "+currentJobIndex+e);
					return new JobLevel();
				}
			}
			set {
				if (value.job == Job.None) {
					currentJobIndex = -1;
					workPositions.Clear();
				} else {
					for (int i=0; i<jobs.Count; i++) {
						if (jobs[i].job == value.job) {
							currentJobIndex = i;
						}
					}
				}

				CalculateMaxWP();
				CalculateCurrentWP();
			}
		}

		public NPCData(EntityData entityData) {
			this.EntityData = entityData;
			gender = entityData.gender;

			// One set index is drawn, so all four armor pieces come from the same set; weapon and
			// ammo are paired the same way below.
			if (entityData.armorSets.Count > 0) {
				int index = Utils.RandomRange(0, entityData.armorSets.Count);
				headEquip = entityData.armorSets[index].headEquip;
				backEquip = entityData.armorSets[index].backEquip;
				chestEquip = entityData.armorSets[index].chestEquip;
				pantsEquip = entityData.armorSets[index].pantsEquip;
			}
			if (entityData.weaponSets.Count > 0) {
				int index = Utils.RandomRange(0, entityData.weaponSets.Count);
				mainHand = entityData.weaponSets[index].weapon;
				secondHand = entityData.weaponSets[index].ammo;
			}
			// Each appearance list is sampled only when non-empty; an empty list leaves the field
			// at its type default.
			if (entityData.faces.Count > 0)
				face = entityData.faces[Utils.RandomRange(0, entityData.faces.Count)];
			if (entityData.hairs.Count > 0)
				hair = entityData.hairs[Utils.RandomRange(0, entityData.hairs.Count)];
			if (entityData.hairColors.Count > 0)
				hairColor = entityData.hairColors[Utils.RandomRange(0, entityData.hairColors.Count)];
			if (entityData.facialHairs.Count > 0)
				facialHair = entityData.facialHairs[Utils.RandomRange(0, entityData.facialHairs.Count)];
			// Facial hair colour is drawn from the same hairColors list in a separate roll, so it
			// can differ from hairColor.
			if (entityData.hairColors.Count > 0)
				facialHairColor = entityData.hairColors[Utils.RandomRange(0, entityData.hairColors.Count)];
			if (entityData.skins.Count > 0)
				skinColor = entityData.skins[Utils.RandomRange(0, entityData.skins.Count)];
		}

		/// <summary>
		/// Compares each assigned position with WorkPosition's == operator.
		/// </summary>
		public bool CheckWorkPosition(WorkPosition itemPosition) {
			for (var i=0; i < workPositions.Count; i++) {
				if (workPositions[i] == itemPosition)
					return true;
			}
			return false;
		}

		public bool CheckBedPosition(WorkPosition itemPosition) {
			if (bedPosition == itemPosition)
				return true;
			return false;
		}

		/// <summary>
		/// When the loaded index is -1, MaxWP and CurrentWP stay at their default 0 rather than
		/// being recalculated.
		/// </summary>
		public NPCData(BinaryReader reader) {
			LoadFromStream(reader);
			if (currentJobIndex >= 0) {
				CalculateMaxWP();
				CalculateCurrentWP();
			}
		}

		// Серилизовать в поток
		public void SaveToStream(BinaryWriter writer) {
			writer.Write(version);
			// The id is narrowed to 16 bits, matching the ushort that LoadFromStream reads back.
			writer.Write((ushort)EntityData.id);
			writer.Write(name ?? "");
			writer.Write(CityID);

			// Each slot is written by the item itself, or as a ushort 0 when empty. The readers
			// take exactly one ushort per slot and rebuild it with ItemFactory.CreateFromID, so an
			// item's SaveToStream must write just that id.
			if (headEquip) headEquip.SaveToStream(writer); else writer.Write((ushort)0);
			if (backEquip) backEquip.SaveToStream(writer); else writer.Write((ushort)0);
			if (chestEquip) chestEquip.SaveToStream(writer); else writer.Write((ushort)0);
			if (pantsEquip) pantsEquip.SaveToStream(writer); else writer.Write((ushort)0);
			if (mainHand) mainHand.SaveToStream(writer); else writer.Write((ushort)0);
			if (secondHand) secondHand.SaveToStream(writer); else writer.Write((ushort)0);
			// Appearance values are narrowed to one byte each, so values above 255 do not survive
			// a round trip.
			writer.Write((byte)face);
			writer.Write((byte)hair);
			writer.Write((byte)facialHair);
			writer.Write((byte)hairColor);
			writer.Write((byte)facialHairColor);
			writer.Write((byte)skinColor);
			writer.Write((byte)gender);
			writer.Write(happiness);

			bedPosition.SaveToStream(writer);

			// Counts precede the lists so that readers know how many entries follow.
			writer.Write(workPositions.Count);
			for (var i=0; i<workPositions.Count; i++) {
				workPositions[i].SaveToStream(writer);
			}

			writer.Write(jobs.Count);
			for (var i=0; i<jobs.Count; i++) {
				jobs[i].SaveToStream(writer);
			}

			writer.Write(currentJobIndex);
		}

		// Серилизовать в поток
		static public void PassToStream(BinaryReader reader, BinaryWriter writer) {
			writer.Write(reader.ReadByte()); // version
			writer.Write(reader.ReadUInt16()); // ENTITY ID
			writer.Write(reader.ReadString()); // NAME
			writer.Write(reader.ReadInt32()); // CITY ID

			writer.Write(reader.ReadUInt16()); // headEquip
			writer.Write(reader.ReadUInt16()); // backEquip
			writer.Write(reader.ReadUInt16()); // chestEquip
			writer.Write(reader.ReadUInt16()); // pantsEquip
			writer.Write(reader.ReadUInt16()); // mainHand
			writer.Write(reader.ReadUInt16()); // secondHand
			writer.Write(reader.ReadByte()); // face
			writer.Write(reader.ReadByte()); // hair
			writer.Write(reader.ReadByte()); // facialHair
			writer.Write(reader.ReadByte()); // hairColor
			writer.Write(reader.ReadByte()); // facialHairColor
			writer.Write(reader.ReadByte()); // skinColor
			writer.Write(reader.ReadByte()); // gender
			writer.Write(reader.ReadByte()); // happiness

			var bedPosition = WorkPosition.LoadFromStream(reader);
			bedPosition.SaveToStream(writer);

			var count = reader.ReadInt32();
			writer.Write(count);
			for (var i=0; i<count; i++) {
				WorkPosition.LoadFromStream(reader).SaveToStream(writer);
			}

			count = reader.ReadInt32();
			writer.Write(count);
			for (var i=0; i<count; i++) {
				JobLevel.LoadFromStream(reader).SaveToStream(writer);
			}

			writer.Write(reader.ReadInt32()); // currentJobIndex
		}

		// Десериализоваить из потока
		public void LoadFromStream(BinaryReader reader)
		{
			// Entries are appended to workPositions and jobs rather than replacing them, so both
			// lists need to start empty, as they do in the reader constructor.
			reader.ReadByte(); // version
			EntityData = EntityDatabase.Instance.entities[reader.ReadUInt16()];
			name = reader.ReadString();
			CityID = reader.ReadInt32();

			headEquip = ItemFactory.CreateFromID(reader.ReadUInt16()) as Armor;
			backEquip = ItemFactory.CreateFromID(reader.ReadUInt16()) as Armor;
			chestEquip = ItemFactory.CreateFromID(reader.ReadUInt16()) as Armor;
			pantsEquip = ItemFactory.CreateFromID(reader.ReadUInt16()) as Armor;
			mainHand = ItemFactory.CreateFromID(reader.ReadUInt16());
			secondHand = ItemFactory.CreateFromID(reader.ReadUInt16());
			face = reader.ReadByte();
			hair = reader.ReadByte();
			facialHair = reader.ReadByte();
			hairColor = (SpineCharacter.HairColor)reader.ReadByte();
			facialHairColor = (SpineCharacter.HairColor)reader.ReadByte();
			skinColor = (SpineCharacter.SkinColor)reader.ReadByte();
			gender = (Gender)reader.ReadByte();
			happiness = reader.ReadByte();

			bedPosition = WorkPosition.LoadFromStream(reader);
			var count = reader.ReadInt32();
			for (var i=0; i<count; i++) {
				workPositions.Add(WorkPosition.LoadFromStream(reader));
			}
			count = reader.ReadInt32();
			for (var i=0; i<count; i++) {
				jobs.Add(JobLevel.LoadFromStream(reader));
			}
			currentJobIndex = reader.ReadInt32();
		}

		// Десериализоваить из потока и выбросить данные в никуда
		static public void DiscardFromStream(BinaryReader reader)
		{
			reader.ReadByte(); // version
			reader.ReadUInt16(); // EntityData
			reader.ReadString(); // name
			// Skips the fixed block: CityID (4 bytes), six ushort item ids (12 bytes) and eight
			// single-byte appearance and happiness values, 4 + 12 + 8 = 24.
			reader.BaseStream.Seek(24, SeekOrigin.Current); // Вся байда под ID

			// Positions and jobs vary in size, so they are parsed and dropped rather than skipped
			// by offset.
			WorkPosition.LoadFromStream(reader); // bedPosition
			var count = reader.ReadInt32();
			for (var i=0; i<count; i++) {
				WorkPosition.LoadFromStream(reader); // workPositions
			}
			count = reader.ReadInt32();
			for (var i=0; i<count; i++) {
				JobLevel.LoadFromStream(reader); // jobs
			}
			reader.ReadInt32(); // currentJobIndex
		}

		/// <summary>
		/// Sums the wp of the assigned positions and subtracts it from MaxWP. For example, MaxWP 14
		/// with positions of wp 4 and 3 leaves 7. The result is only correct after CalculateMaxWP
		/// has run.
		/// </summary>
		public void CalculateCurrentWP() {
			CurrentWP = 0;
			for (var i=0; i < workPositions.Count; i++) {
				CurrentWP += workPositions[i].wp;
			}
			CurrentWP = MaxWP - CurrentWP;
		}

		/// <summary>
		/// Adding or removing a position refreshes CurrentWP but not MaxWP; List.Remove drops only
		/// the first equal entry.
		/// </summary>
		public void AddWorkPosition(WorkPosition workPosition) {
			workPositions.Add(workPosition);
			CalculateCurrentWP();
		}

		public void RemoveWorkPosition(WorkPosition workPosition) {
			workPositions.Remove(workPosition);
			CalculateCurrentWP();
		}

		/// <summary>
		/// Farmer scales as 6 plus 4 per level, so level 2 gives 14, and Lumberjack as 3 plus 2 per
		/// level, so level 1 gives 5. Other listed jobs get 1, and None or unlisted jobs get 0.
		/// </summary>
		public void CalculateMaxWP() {
			var job = CurrentJob;
			switch (job.job) {
				case Job.None: MaxWP = 0; break;
				case Job.Guard: MaxWP = 1; break;
				case Job.Farmer: MaxWP = 6 + (job.level*4); break; // WARNING!
				case Job.Blacksmith: MaxWP = 1; break;
				case Job.Teacher: MaxWP = 1; break;
				case Job.Researcher: MaxWP = 1; break;
				case Job.Builder: MaxWP = 1; break;
				case Job.Rancher: MaxWP = 1; break;
				case Job.Banker: MaxWP = 1; break;
				case Job.Medic: MaxWP = 1; break;
				case Job.Lumberjack: MaxWP = 3 + (job.level*2); break; // WARNING!
				case Job.Miner: MaxWP = 1; break;
				default: MaxWP = 0; break;
			}
		}

		/// <summary>
		/// Rerolls the job list from the template, replaces the name with the localized villager
		/// label, and then refreshes the attached NPC's displayed name if one is set.
		/// currentJobIndex and the work points are left as they were.
		/// </summary>
		public void ValidateToCity() {
			GenerateJobLevels(jobs, EntityData);
			name = GenerateName();
			if (npc)
				npc.UpdateName();
		}

		private static string GenerateName() {
			// The name is the localized string for the key ui.Villager, so every generated NPC
			// gets the same name.
			return LanguageManager.Instance.GetString("ui.Villager");
		}

		/// <summary>
		/// Each possible job is rolled independently and kept when Random.value is at most its
		/// chance, so a chance of 1 always passes. A job listed twice yields one entry at the
		/// higher passing level; for example, Farmer 1 and Farmer 3 both passing leave a single
		/// Farmer 3.
		/// </summary>
		private static void GenerateJobLevels(List<JobLevel> jobs, EntityData entityData) {
			jobs.Clear();
			for (int i = 0; i < entityData.possibleJobs.Count; i++) {
				var chance = UnityEngine.Random.value <= entityData.possibleJobs[i].chance;
				if (chance) {
					bool success = false;
					for (int j=0; j<jobs.Count; j++) {
						if (jobs[j].job == entityData.possibleJobs[i].job) {
							if (jobs[j].level < entityData.possibleJobs[i].level) {
								jobs[j] = new JobLevel(entityData.possibleJobs[i].job, entityData.possibleJobs[i].level);
								success = true;
								break;
							}
							else {
								success = true;
								break;
							}
						}
					}
					if (!success) {
						jobs.Add(new JobLevel(entityData.possibleJobs[i].job, entityData.possibleJobs[i].level));
					}
				}
			}
		}
	}
}
