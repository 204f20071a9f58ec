/*
 * Per-biome settings asset covering terrain, music, clouds, spawns, ambience, temperatures and
 * underground textures, plus a background layer array of ten entries by default whose scales can
 * fall back to one biome-wide value.
 */
using System.Collections.Generic;
using UnityEngine;

public class BiomeData : ScriptableObject {
    public BiomeID id;
    public BlockID biomeBlock;
    public CoverageID biomeCoverage;
    public Music biomeMusic;
    public Music stormMusic;
    public bool haveClouds = true;
    public bool haveRainyClouds = true;
    public float scaleFactor = 0.16f;
    public List<EntityManager.EntitySpawn> spawns = new List<EntityManager.EntitySpawn>();
    public List<EntityManager.EntitySpawn> undergroundSpawns = new List<EntityManager.EntitySpawn>();
    public BaseAmbient ambient;
    public BaseAmbient combat;
    public float dayTemperature;
    public float nightTemperature;
    public float dayRainingTemperature;
    public float nightRainingTemperature;
    public Texture2D underground;
    public Texture2D undergroundTop;       
    public BackgroundLayer[] layers = new BackgroundLayer[10];

    /// <summary>
    /// A layer scaleFactor of 0 means unset, so an unset layer returns the biome value (0.16 unless
    /// changed); an index outside the array throws.
    /// </summary>
    public float ScaleFactor(int layer) {
        if (layers[layer].scaleFactor != 0) {
            return layers[layer].scaleFactor;
        }
        return scaleFactor;
    }
}
