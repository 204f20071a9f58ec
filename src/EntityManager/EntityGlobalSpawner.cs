/*
 * Start launches two endless coroutines. The first decides from the current entity density whether
 * to try a spawn near the player. The second, every half second, moves entities between the active
 * and disabled lists based on their distance from the player. Spawn tries up to eight candidate
 * spots: it drops walkers onto ground, checks the space with CheckFree and instantiates a prefab
 * picked for the biome. lastPosition is refreshed whenever no spawn happens, and it biases which
 * side of the player the next spawn lands on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	public class EntityGlobalSpawner : MonoBehaviour
	{
		public bool canSpawn = true;

		/// <summary>
		/// Spawn offset ranges from the player in planet-position units, and the density at which
		/// the surface spawn chance reaches zero (three times this underground).
		/// </summary>
		static public int xMinSpawn = 60;
		static public int xMaxSpawn = 100;
		static public int yMinSpawn = 40;
		static public int yMaxSpawn = 60;
		static public int maxDensity = 10;

		private List<Entity> toDespawn = new List<Entity>();
		private List<Entity> toReactivate = new List<Entity>();
		private Vector2i lastPosition;

		private void Start()
		{
			StartCoroutine(SpawnUpdate());
			StartCoroutine(DespawnUpdate());
		}

		private IEnumerator SpawnUpdate()
		{
			while (true)
			{
				// Once a region map exists, the coroutine ends for good and does not resume.
				if (Region.Instance.map != null)
					yield break;

				bool underground = GameManager.Instance.PlayerPlanetPosition().y < Region.Instance.surfaceLevel;

				yield return new WaitForSeconds(underground ? 0.6f : 1f);

				if (canSpawn)
				{
					// Chance is (1 − normalized density) × 0.8 underground or × 0.2 on the
					// surface, with density normalized against 3 × maxDensity underground and
					// maxDensity above.
					bool toSpawn = underground ? Random.value <= (1 - Utils.Normalize(GameManager.Instance.EntitiesDensity, 0, maxDensity * 3)) * 0.8f :
					Random.value <= (1 - Utils.Normalize(GameManager.Instance.EntitiesDensity, 0, maxDensity)) * 0.2f;

					if (toSpawn)
						Spawn();
					else
						lastPosition = GameManager.Instance.PlayerPlanetPosition();
				}
			}
		}

		private IEnumerator DespawnUpdate()
		{
			WaitForSeconds time = new WaitForSeconds(0.5f);
			while (true)
			{
				List<Entity> entities = GameManager.Instance.Entities;
				PlayerCharacter player = GameManager.Instance.player;

				// Entities beyond 64 horizontally or 40 vertically are only queued here, since
				// removing them while indexing would skip elements.
				for (int i = 0; i < entities.Count; i++)
					if (Mathf.Abs(entities[i].transform.position.x - player.transform.position.x) > 64 ||
						Mathf.Abs(entities[i].transform.position.y - player.transform.position.y) > 40)
						toDespawn.Add(entities[i]);

				List<Entity> disabledEntities = GameManager.Instance.disabledEntities;

				// The tests are strict in both directions, so an entity exactly at 64 or 40 stays
				// in whichever list holds it.
				for (int i = 0; i < disabledEntities.Count; i++)
					if (Mathf.Abs(disabledEntities[i].transform.position.x - player.transform.position.x) < 64 &&
						Mathf.Abs(disabledEntities[i].transform.position.y - player.transform.position.y) < 40)
						toReactivate.Add(disabledEntities[i]);

				for (int i = 0; i < toReactivate.Count; i++)
				{
					disabledEntities.Remove(toReactivate[i]);
					entities.Add(toReactivate[i]);
					toReactivate[i].SetEnable();
				}

				for (int i = 0; i < toDespawn.Count; i++)
				{
					entities.Remove(toDespawn[i]);
					// Entities tied to a chunk are disabled and kept for later reactivation;
					// chunkless ones go to Despawn.
					if (toDespawn[i].chunk != null)
					{
						toDespawn[i].SetDisable();
						disabledEntities.Add(toDespawn[i]);
					}
					else
						toDespawn[i].Despawn();
				}

				// Both queues are fields reused every tick, so they must be emptied here.
				toDespawn.Clear();
				toReactivate.Clear();

				yield return time;
			}
		}

		private void Spawn()
		{
			try
			{
				int tries = 8;

				Vector2i playerPos = GameManager.Instance.PlayerPlanetPosition();

				// This underground threshold is 10 below surfaceLevel, stricter than the one
				// SpawnUpdate uses for timing and chance.
				bool underground = playerPos.y < Region.Instance.surfaceLevel - 10;

				while (tries > 0)
				{
					tries--;

					int randomOffsetX = Random.Range(xMinSpawn, xMaxSpawn);

					// Example: if the player moved left since lastPosition, the offset is always
					// negative; otherwise each side has half the chance.
					if (playerPos.x < lastPosition.x || Random.value < 0.5f)
						randomOffsetX *= -1;

					int randomOffsetY;
					if (underground)
					{
						randomOffsetY = Random.Range(yMinSpawn, yMaxSpawn);

						if (Random.value < 0.5f)
							randomOffsetY *= -1;
					}
					else
					{
						// On the surface the offset only goes upward, 0 to yMaxSpawn/2 − 1, so
						// walkers can then drop down to ground.
						randomOffsetY = Random.Range(0, yMaxSpawn / 2);
					}

					int spawnPosX = playerPos.x + randomOffsetX;
					int spawnPosY = playerPos.y + randomOffsetY;

					if (underground)
					{
						// A candidate within 30 of the surface ends the whole attempt, not just
						// this try.
						if (spawnPosY > Region.Instance.surfaceLevel - 30)
							return;

						spawnPosY = Mathf.Min(spawnPosY, Region.Instance.surfaceLevel);
					}

					ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(spawnPosX, spawnPosY);
					// These checks also return, which skips the remaining tries and the
					// lastPosition update.
					if (!chunkBlock.chunk || chunkBlock.chunk.City != null || Region.Instance.GetNotSpawn(chunkBlock.chunk, chunkBlock.x, chunkBlock.y))
						return;

					BiomeID biome = Region.Instance.GetBiome(spawnPosX, spawnPosY);
					EntityData entityData = EntityToSpawn(biome, underground);

					if (entityData == null)
						return;

					Vector2 pos;

					if (!entityData.flyer)
					{
						// Walks down at most 30 cells looking for a solid block. Example: empty
						// from 50 to 45 and solid at 44 leaves spawnPosY at 44, and the increment
						// below puts the spawn at 45.
						bool dirt = true;
						int dirtTries = 0;

						BlockID blockID = BlockID.None;

						do
						{
							dirtTries++;
							if (dirtTries > 30)
							{
								dirt = false;
								break;
							}

							spawnPosY--;
							blockID = Region.Instance.GetBlock(spawnPosX, spawnPosY, false);
						} while (blockID == BlockID.None);

						if (!dirt || blockID == BlockID.None)
							continue;

						spawnPosY++;

						// Rejects ground more than 6 above the biome's surface layer for this
						// column.
						if ((spawnPosY - BiomeGeneration.SurfaceLayer(biome, spawnPosX)) > 6)
							continue;
					}

					pos = FindNearSpawnPoint(spawnPosX, spawnPosY, entityData.width, entityData.height);
					// Vector2.zero means no spot was found.
					if (pos != Vector2.zero)
					{
						chunkBlock = Region.Instance.GetChunkBlock((int)pos.x, (int)pos.y);

						// Converts the planet cell to world space: chunk origin plus half a unit
						// per block.
						pos = new Vector2(chunkBlock.chunk.transform.position.x + chunkBlock.x * 0.5f, chunkBlock.chunk.transform.position.y + chunkBlock.y * 0.5f);

						if (pos.y - BiomeGeneration.SurfaceLayer(biome, spawnPosX) > 12)
							continue;

						Entity entity = Instantiate(entityData.prefab, pos, Quaternion.identity);
						entity.entityData = entityData;
						entity.faction = entityData.faction;
						if (entityData.type == TypeNPC.NormalNPC)
							entity.GetComponent<NPC>().NpcData = new NPCData(entityData);

						return;
					}
				}

				// Reached only when all eight tries end in continue.
				lastPosition = GameManager.Instance.PlayerPlanetPosition();
			}
			catch (System.Exception ex)
			{
				Debug.LogError(ex.ToString());
			}
		}

		public static Vector2 FindNearSpawnPoint(int x, int y, int width, int height)
		{
			// Scans from y up to y + 9 and returns the first free spot.
			for (int i = 0; i < 10; i++)
			{
				if (CheckFree(x, y + i, width, height))
					return new Vector2(x, y + i);
			}

			return Vector2.zero;
		}

		public static bool CheckFree(int x, int y, int width, int height)
		{
			// Bounds are inclusive: width 2 and height 3 at (10, 5) checks x 9..11 and y 5..8.
			for (int h = y; h <= y + height; h++)
				for (int w = x - width / 2; w <= x + width / 2; w++)
					if (Region.Instance.GetBlock(w, h, false) != BlockID.None)
						return false;

			return true;
		}

		public EntityData EntityToSpawn(BiomeID biome, bool underground)
		{
			float time = TimeManager.Instance.Hour;

			if (underground)
			{
				// Each entry gets its own roll in list order, so earlier entries win more often.
				// With two entries at 0.5, the first is picked half the time, the second a
				// quarter, and nothing a quarter. Underground ignores the hour.
				for (int i = 0; i < BiomeDatabase.Instance.biomes[biome].undergroundSpawns.Count; i++)
				{
					EntitySpawn p = BiomeDatabase.Instance.biomes[biome].undergroundSpawns[i];
					if (Random.value < p.daySpawnChance)
					{
						return p.entity;
					}
				}
			}
			else
			{
				for (int i = 0; i < BiomeDatabase.Instance.biomes[biome].spawns.Count; i++)
				{
					EntitySpawn p = BiomeDatabase.Instance.biomes[biome].spawns[i];
					// Night runs from 20:00 up to, but not including, 6:00.
					if (time >= 20 || time < 6)
					{
						if (Random.value < p.nightSpawnChance)
						{
							return p.entity;
						}
					}
					else
					{
						if (Random.value < p.daySpawnChance)
						{
							return p.entity;
						}
					}
				}
			}

			// Null when every roll fails, which makes Spawn give up this attempt.
			return null;
		}
	}
}
