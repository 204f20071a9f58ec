/*
 * Pairs an entity's data with separate day and night spawn chances, each limited to 0–1 in the
 * inspector.
 */
using UnityEngine;
using Random = UnityEngine.Random;

namespace EntityManager
{
    [System.Serializable]
    public class EntitySpawn
    {
        public EntityData entity;
        [Range(0, 1)]
        public float daySpawnChance;
        [Range(0, 1)]
        public float nightSpawnChance;
    }
}
