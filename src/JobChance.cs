/*
 * Serializable job, level and chance triple; Range keeps chance between 0 and 1 in the inspector.
 */
using System;
using UnityEngine;

[Serializable]
public struct JobChance {
    public Job job;
    public byte level;
    [Range(0f, 1f)]
    public float chance;

    public JobChance(Job job, byte level, float chance) {
        this.job = job;
        this.level = level;
        this.chance = chance;
    }
}
