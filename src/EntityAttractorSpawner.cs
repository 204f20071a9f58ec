/*
 * An attractor that, in the region scene, regularly tries to spawn one of its listed entities near
 * its world item, within a global density cap and a per-spawner population limit. Each Spawn call
 * makes up to 16 attempts. An attempt picks an offset, drops non-flyers onto the ground, asks the
 * global spawner for a free point, and creates the entity only where the camera can't see it.
 */
using EntityManager;
using System.Collections.Generic;
using UnityEngine;


public class EntityAttractorSpawner : Attractor
{
    public WorldItem worldItem;
    public float spawnInterval;
    public int maxEntities;
    public bool ignoreGlobalDensity;
    public List<EntityData> entitiesToSpawn;
    public Vector2 size;

    protected override void Start()
    {
        base.Start();

        // Spawning starts 2 seconds after Start and repeats every spawnInterval seconds.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            InvokeRepeating("Spawn", 2f, spawnInterval);
    }

    public void Spawn()
    {
        // Limit spawner to global maximum density
        if (ignoreGlobalDensity == false && GameManager.Instance.EntitiesDensity > EntityGlobalSpawner.maxDensity)
            return;

        // Limit spawner to maximum entities
        int count = 0;
        // Counts live entities whose EntityData appears in the list; an entry listed twice counts
        // its entities twice.
        for (int a = 0; a < GameManager.Instance.Entities.Count; a++)
            for (int i = 0; i < entitiesToSpawn.Count; i++)
                if (entitiesToSpawn[i] == GameManager.Instance.Entities[a].entityData)
                    count++;
        // Spawning is refused only when the count exceeds maxEntities, so with maxEntities 3
        // another spawn can still happen while three exist.
        if (count > maxEntities)
            return;

        int max = 16;
        while (max > 0)
        {
            max--;

            int x, y;
            // When the spawner's area is on screen, offsets range wider (up to ±xMaxSpawn and 0 to
            // yMaxSpawn) so the spawn can land off screen. Otherwise they stay within ±2
            // horizontally and 0 to 2 upward.
            if (IsVisible(transform.position.x, transform.position.y, (int)size.x, (int)size.y))
            {
                x = Random.Range(0, EntityGlobalSpawner.xMaxSpawn + 1);
                if (Random.value < 0.5f)
                    x *= -1;

                y = Random.Range(0, EntityGlobalSpawner.yMaxSpawn + 1);
            }
            else
            {
                x = Random.Range(0, 3);
                if (Random.value < 0.5f)
                    x *= -1;

                y = Random.Range(0, 3);
            }

            Vector2 pp = Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y);
            x = (int)pp.x + x;
            y = (int)pp.y + y;
            EntityData data = entitiesToSpawn[Random.Range(0, entitiesToSpawn.Count)];
            // A null entry ends the whole call, not just this attempt.
            if (data == null) return;

            if (!data.flyer)
            {
                BlockID blockID = BlockID.None;
                // Walks down from the cell below the chosen one to the first solid block, then
                // spawns on the cell above it. Reaching y 0 without finding ground moves on to the
                // next attempt.
                while (((int)blockID == 0 || blockID == BlockID.None) && y > 0)
                {
                    y--;
                    blockID = Region.Instance.GetBlock(x, y);
                }
                if ((int)blockID == 0 || blockID == BlockID.None)
                    continue;
                y += 1;
            }

            Vector2 position = EntityGlobalSpawner.FindNearSpawnPoint(x, y, data.width, data.height);
            // A zero vector means no spawn point was found.
            if (position != Vector2.zero)
            {
                ChunkBlock chunkBlock = Region.Instance.GetChunkBlock((int)position.x, (int)position.y);
                // Converts block coordinates to world space, where each block is half a world
                // unit.
                position = new Vector2(chunkBlock.chunk.transform.position.x + chunkBlock.x * 0.5f, chunkBlock.chunk.transform.position.y + chunkBlock.y * 0.5f);

                if (!IsVisible(position.x, position.y, data.width, data.height))
                {
                    Entity entity = Instantiate(data.prefab, position, Quaternion.identity);
                    // Initialize
                    entity.entityData = data;
                    entity.faction = data.faction;
                    // At most one entity is spawned per call.
                    break;
                }
            }
        }
    }

    bool IsVisible(float x, float y, int width, int height)
    {
        Vector2 min = Utils.CamMain.ViewportToWorldPoint(new Vector2(-0.05f, -0.05f));
        Vector2 max = Utils.CamMain.ViewportToWorldPoint(new Vector2(1.05f, 1.05f));
        // The horizontal half-extent is width/4 units around x, so width 4 covers x-1 to x+1.
        // Vertically, y is treated as the bottom with height/2 above it. The viewport is padded by
        // 5% on every side.
        if ((x + ((width * 0.5f) / 2) > min.x && x - ((width * 0.5f) / 2) < max.x) && (y + (height * 0.5f) > min.y && y < max.y))
        {
            return true;
        }
        return false;
    }
}
