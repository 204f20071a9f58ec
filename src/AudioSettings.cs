using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Hours of the day, from start to end.
/// </summary>
[Serializable]
public struct HourPeriod {
    public float start;
    public float end;
}

/// <summary>
/// The game's audio settings asset: the hours of each day section, the mixer snapshots, the shared
/// SFX prefabs and the 3D falloff given to 3D sounds.
/// </summary>
[CreateAssetMenu]
public class AudioSettings : ScriptableObject {
    public HourPeriod dawnTime;
    public HourPeriod dayTime;
    public HourPeriod nightTime;

    public AudioMixerSnapshot normalSnapshot;
    public AudioMixerSnapshot bossSnapshot;
    public AudioMixerSnapshot dawnSnapshot;
    public AudioMixerSnapshot daySnapshot;
    public AudioMixerSnapshot nightSnapshot;
    public AudioMixerSnapshot menuSnapshot;

    [Tooltip("Seconds before the same SFX can be spawned again")]
    public float sfxSpawnDelay = 0.05f;
    public float spread;
    public float minDistance = 1f;
    public float maxDistance = 500f;

    public SFX swordSwing;
    public SFX swordHit;
    public SFX greatSwordSwing;
    public SFX greatSwordHit;
    public SFX hammerSwing;
    public SFX hammerHit;
    public SFX greatHammerSwing;
    public SFX greatHammerHit;
    public SFX spearSwing;
    public SFX spearHit;
    public SFX text;
    public SFX mainMenu;
    public SFX click;
    public SFX charCreationClick;
    public SFX craft;
    public SFX mouseOver;
    public SFX tabSelection;
    public SFX openWindow;
    public SFX closeWindow;
    public SFX dialogOpen;
    public SFX dialogClick;
    public SFX arrowHit;
    public SFX arrowStick;
    public SFX bowPull;
    public SFX bowRelease;
    public SFX collectDrop;
    public SFX harvest;
    public SFX watering;
    public SFX genericItemHit;
}
