/*
 * Chooses and crossfades the game's music, ambient loops and mixer snapshots, and pools short
 * sound-effect instances. Start picks the track for the Menu or WorldMap scene. In the Region
 * scene, the DoUpdate coroutine re-evaluates the player's map, chunk, hour, biome, weather and
 * combat state every two seconds. Public PlayMusic and PlayAmbient calls set priority flags that
 * stop that loop from overriding their choice until they are released. Sound effects are taken
 * from per-prefab queues, throttled by the last spawn time of each prefab, and returned to the
 * queue by Despawn. The static Instance is set in Awake and cleared in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour {
    /// <summary>
    /// FadeIn receives musicFadeInSpeed and musicFadeInDelay only for biome music, in
    /// LoadBiomeMusic.
    /// </summary>
    public float musicFadeOutSpeed = 0.5f;
    public float musicFadeInSpeed = 0.5f;
    public float musicFadeInDelay = 1f;

    public Music menuMusic;
    /// <summary>
    /// Both LoadMusic overloads pass this value to FadeIn. That covers every named, map or chunk
    /// track, not only the menu one.
    /// </summary>
    public float menuMusicFadeIn = 0.15f;
    public Music mapMusic;
    public AudioMixer audioMixer;
    public AudioSettings audioSettings;
    public Sounds sounds;   //all sounds database
    public enum DaySection { None, Dawn, Day, Night } //Sections of a day
    /// <summary>
    /// Holds the last day section whose snapshot transition was started, so the two-second loop
    /// starts each transition once instead of on every tick. Start resets it to None, so the first
    /// time-of-day check in a Region always picks a section.
    /// </summary>
    DaySection currentDaySection;
    //Audio on play
    Music currentMusic;
    private float musicFade = 1;
    BaseAmbient currentAmbient;
    private BaseAmbient currentCombat;
    IEnumerator musicVolCoroutine;
    Dictionary<SFX, Queue<SFX>> pool = new Dictionary<SFX, Queue<SFX>>(); //SFX queues to reutilize gameobject instances/pooling
    /// <summary>
    /// Holds the Time.time of the latest spawn of each SFX prefab. Spawn compares it with
    /// audioSettings.sfxSpawnDelay to drop repeats that come too close together.
    /// </summary>
    Dictionary<SFX, float> lastPlayTimes = new Dictionary<SFX, float>();
    private float musicDayVolume;
    /// <summary>
    /// Set by PlayMusic. While it is true, DoUpdate skips both the snapshot choice and the music
    /// choice.
    /// </summary>
    private bool musicPriority = false;
    /// <summary>
    /// Set by PlayAmbient. While it is true, DoUpdate leaves the ambient loop alone. The combat
    /// ambient is still managed.
    /// </summary>
    private bool ambientPriority = false;

    /// <summary>
    /// Any scene other than Menu and WorldMap gets no music here. Region music is chosen by
    /// DoUpdate instead.
    /// </summary>
    private void Start() {
        currentDaySection = DaySection.None;
        switch (SceneDefinitions.Instance.scene) {
            case SceneDefinitions.Scene.Menu:
                LoadMusic(menuMusic);
                break;
            case SceneDefinitions.Scene.WorldMap:
                LoadMusic(mapMusic);
                break;
        }

        StartCoroutine(DoUpdate());
    }

    /// <summary>
    /// In a Region, this loops forever at two-second intervals and only stops with the component.
    /// In any other scene it applies the menu snapshot once and ends.
    /// </summary>
    IEnumerator DoUpdate() {
        var interval = new WaitForSeconds(2);
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
            while (true) {
                // Looks up the chunk block under the player. Both the snapshot choice and the
                // music choice below read it.
                var block = Region.Instance.GetChunkBlock(Region.Instance.GetPlanetPosition(GameManager.Instance.player.transform.position));
                if (!musicPriority) {
                    // Snapshot precedence runs in this order: a map's own snapshot, then a
                    // music-marked chunk outside a city, then the time of day. A value of None at
                    // either of the first two levels falls through to the next.
                    if (Region.Instance.map != null && Region.Instance.map.snapshot != Map.AudioSnapshot.None) {
                        switch (Region.Instance.map.snapshot) {
                            case Map.AudioSnapshot.Normal:
                                audioSettings.normalSnapshot.TransitionTo(0.5f);
                                break;
                            case Map.AudioSnapshot.Boss:
                                audioSettings.bossSnapshot.TransitionTo(0.5f);
                                break;
                        }
                    } else if (block.chunk != null && block.chunk.City == null && Region.Instance.GetMusicMark(block.chunk, block.x, block.y) && block.chunk.audioSnapshot != Map.AudioSnapshot.None) {
                        switch (block.chunk.audioSnapshot) {
                            case Map.AudioSnapshot.Normal:
                                audioSettings.normalSnapshot.TransitionTo(0.5f);
                                break;
                            case Map.AudioSnapshot.Boss:
                                audioSettings.bossSnapshot.TransitionTo(0.5f);
                                break;
                        }
                    } else {
                        var time = TimeManager.Instance.Hour;
                        // The sections are tested against audioSettings hour ranges. For example,
                        // with dawn 5–7, day 7–19 and night 19–5, hour 6 selects Dawn, hour 12
                        // selects Day, and hours 20 and 3 select Night. An hour that is already in
                        // the current section matches no branch, so nothing restarts.
                        if (currentDaySection != DaySection.Dawn && time < audioSettings.dayTime.start && time >= audioSettings.dawnTime.start && time < audioSettings.dawnTime.end) {
                            currentDaySection = DaySection.Dawn;
                            audioSettings.dawnSnapshot.TransitionTo(Mathf.Max(0, TimeManager.hourSeconds * (audioSettings.nightTime.end - time)));
                        } else if (currentDaySection != DaySection.Day && time < audioSettings.nightTime.start && time >= audioSettings.dayTime.start && time < audioSettings.dayTime.end) {
                            currentDaySection = DaySection.Day;
                            audioSettings.daySnapshot.TransitionTo(Mathf.Max(0, TimeManager.hourSeconds * (audioSettings.dawnTime.end - time)));
                        } else if (currentDaySection != DaySection.Night && (time >= audioSettings.nightTime.start || (time < audioSettings.nightTime.end && time < audioSettings.dawnTime.start))) {
                            currentDaySection = DaySection.Night;
                            // Hours after midnight but before dawn switch to the night snapshot at
                            // once, with no transition time.
                            if (time < audioSettings.dawnTime.start) {
                                audioSettings.nightSnapshot.TransitionTo(0);
                            } else {
                                audioSettings.nightSnapshot.TransitionTo(Mathf.Max(0, TimeManager.hourSeconds * (audioSettings.dayTime.end - time)));
                            }
                        }
                    }
                    // A map's music name overrides chunk and biome music. If the name resolves, or
                    // is "none", LoadMusic receives the prefab. A null prefab means fading out to
                    // silence. Any other unknown name falls back to biome music.
                    if (Region.Instance.map != null) {
                        Music m = sounds.GetMusic(Region.Instance.map.music);
                        if (m != null || Region.Instance.map.music.Equals("none", StringComparison.OrdinalIgnoreCase)) {
                            LoadMusic(m);
                        } else {
                            LoadBiomeMusic(GameManager.Instance.CurrentBiome, GameManager.Instance.Weather);
                        }
                            
                    } else if (block.chunk != null && block.chunk.City != null) {
                        // City chunks always use this fixed track name. A chunk's own music plays
                        // only where the region marks that block.
                        LoadMusic("City Stone Age");
                    } else if (block.chunk != null && Region.Instance.GetMusicMark(block.chunk, block.x, block.y)) {
                        LoadMusic(block.chunk.musicName);
                    } else {
                        LoadBiomeMusic(GameManager.Instance.CurrentBiome, GameManager.Instance.Weather);
                    }
                }
                // Ambient is only re-chosen while inside a map. Elsewhere the loop leaves the
                // current ambient loop unchanged.
                if(!ambientPriority && Region.Instance.map != null) {
                    BaseAmbient a = sounds.GetAmbient(Region.Instance.map.ambient);
                    if (a != null || Region.Instance.map.ambient.Equals("none", StringComparison.OrdinalIgnoreCase)) {
                        LoadAmbient(a);
                    } else {
                        LoadBiomeAmbient(GameManager.Instance.CurrentBiome);
                    }
                }
                // The biome's combat ambient plays while a creature has a target, and fades when none has.
                if (GameManager.Instance.InCombat != (currentCombat != null) && BiomeDatabase.Instance.biomes.TryGetValue(GameManager.Instance.CurrentBiome, out BiomeData combatBiome)) {
                    if (currentCombat) {
                        currentCombat.FadeOut();
                        currentCombat = null;
                    } else if (combatBiome.combat) {
                        currentCombat = Instantiate(combatBiome.combat, transform);
                        currentCombat.prefab = combatBiome.combat;
                        currentCombat.Play();
                    }
                }
                yield return interval;
            }
        } else {
            // Outside a Region, the menu snapshot is applied instantly and the coroutine ends.
            audioSettings.menuSnapshot.TransitionTo(0);
        }
    }

    IEnumerator FadeInMusicVol() {
        musicFade = 0f;
        do {
            musicFade += Time.deltaTime * musicFadeInSpeed;
            yield return null;
        } while (musicFade < 1f);
    }

    /// <summary>
    /// Only Sunny and Rainy weather pick a track. Any other weather, a biome missing from the
    /// database, or a biome with no prefab for the weather keeps whatever music is already playing.
    /// </summary>
    void LoadBiomeMusic(BiomeID biome, Weather weather) {
        if (BiomeDatabase.Instance.biomes.TryGetValue(biome, out BiomeData biomeData)) {
            switch (weather) {
                case Weather.Sunny:
                    if (biomeData.biomeMusic) {
                        // The prefab comparison keeps the same biome track from restarting on
                        // every two-second tick.
                        if (!currentMusic || biomeData.biomeMusic != currentMusic.prefab) {
                            MusicFadeOut();
                            currentMusic = Instantiate(biomeData.biomeMusic);
                            currentMusic.prefab = biomeData.biomeMusic;
                            currentMusic.transform.SetParent(transform);
                            currentMusic.FadeIn(musicFadeInSpeed, musicFadeInDelay);
                        }
                    }
                    break;
                case Weather.Rainy:
                    if (biomeData.stormMusic) {
                        if (!currentMusic || biomeData.stormMusic != currentMusic.prefab) {
                            MusicFadeOut();
                            currentMusic = Instantiate(biomeData.stormMusic);
                            currentMusic.prefab = biomeData.stormMusic;
                            currentMusic.transform.SetParent(transform);
                            currentMusic.FadeIn(musicFadeInSpeed, musicFadeInDelay);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Rainy weather, or a biome with no ambient prefab, keeps the current ambient instead of
    /// silencing it.
    /// </summary>
    void LoadBiomeAmbient(BiomeID biome) {
        if (BiomeDatabase.Instance.biomes.TryGetValue(biome, out BiomeData biomeData)) {
            if (GameManager.Instance.Weather != Weather.Rainy) {
                if (biomeData.ambient) {
                    if (!currentAmbient || biomeData.ambient != currentAmbient.prefab) {
                        AmbientFadeOut();
                        currentAmbient = Instantiate(biomeData.ambient, transform);
                        currentAmbient.prefab = biomeData.ambient;
                        currentAmbient.Play();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A non-null track is loaded and locks out DoUpdate's music and snapshot choice. A null track
    /// only clears the lock, and the loop then picks music on its next tick. Snapshots other than
    /// Normal and Boss are not applied.
    /// </summary>
    public void PlayMusic(Music music, Map.AudioSnapshot snapshot, bool fadeIn = true, float delay = 0) {
        if (music != null) {
            LoadMusic(music, fadeIn, delay);
            musicPriority = true;
            switch (snapshot) {
                case Map.AudioSnapshot.Normal:
                    audioSettings.normalSnapshot.TransitionTo(0.5f);
                    break;
                case Map.AudioSnapshot.Boss:
                    audioSettings.bossSnapshot.TransitionTo(0.5f);
                    break;
            }
            return;
        }
        musicPriority = false;
    }

    /// <summary>
    /// "none", in any letter case, fades the music out and keeps the lock, so the loop cannot
    /// restart music. A name that resolves loads that track and keeps the lock. An unknown name
    /// releases the lock without touching the current music.
    /// </summary>
    public void PlayMusic(string musicName, Map.AudioSnapshot snapshot, bool fadeIn = true, float delay = 0) {
        if (musicName.Equals("none", StringComparison.OrdinalIgnoreCase)) {
            MusicFadeOut();
            currentMusic = null;
            musicPriority = true;
            switch (snapshot) {
                case Map.AudioSnapshot.Normal:
                    audioSettings.normalSnapshot.TransitionTo(0.5f);
                    break;
                case Map.AudioSnapshot.Boss:
                    audioSettings.bossSnapshot.TransitionTo(0.5f);
                    break;
            }
            return;
        }

        Music m = sounds.GetMusic(musicName);

        if (m != null) {
            LoadMusic(m, fadeIn, delay);
            musicPriority = true;
            switch (snapshot) {
                case Map.AudioSnapshot.Normal:
                    audioSettings.normalSnapshot.TransitionTo(0.5f);
                    break;
                case Map.AudioSnapshot.Boss:
                    audioSettings.bossSnapshot.TransitionTo(0.5f);
                    break;
            }
            return;
        }
        musicPriority = false;
    }

    /// <summary>
    /// Fades out and drops the current instance when asked for nothing or for a different prefab,
    /// then creates a fresh instance if the slot is empty. Example: playing A and asked for A
    /// changes nothing. Asked for B, A fades out and B is created. Asked for null, A fades out and
    /// nothing is created.
    /// </summary>
    void LoadMusic(Music music, bool fadeIn = true, float delay = 0) {
        if(music == null || (currentMusic != null && currentMusic.prefab != music)) {
            MusicFadeOut();
            currentMusic = null;
        }

        if(music != null && currentMusic == null) {
            currentMusic = Instantiate(music, transform);
            currentMusic.prefab = music;
            // With fadeIn false, the track starts at once with Play, and the delay argument is
            // ignored.
            if (fadeIn) {
                currentMusic.FadeIn(menuMusicFadeIn, delay);
            } else {
                currentMusic.Play();
            }
        }
    }

    /// <summary>
    /// Matches the Music overload after the lookup. A name not found in the sounds database behaves
    /// like null and fades the current track out.
    /// </summary>
    void LoadMusic(string musicName, bool fadeIn = true, float delay = 0) {
        Music m = sounds.GetMusic(musicName);

        if (m == null || (currentMusic != null && currentMusic.prefab != m)) {
            MusicFadeOut();
            currentMusic = null;
        }

        if (m != null && currentMusic == null) {
            currentMusic = Instantiate(m, transform);
            currentMusic.prefab = m;
            if (fadeIn) {
                currentMusic.FadeIn(menuMusicFadeIn, delay);
            } else {
                currentMusic.Play();
            }
        }
    }

    /// <summary>
    /// Follows the same lock rules as PlayMusic(string). "none" silences the ambient and holds the
    /// lock, a known name loads it and holds the lock, and an unknown name only releases the lock.
    /// </summary>
    public void PlayAmbient(string ambientName) {
        if (ambientName.Equals("none", StringComparison.OrdinalIgnoreCase)) {
            AmbientFadeOut();
            currentAmbient = null;
            ambientPriority = true;
            return;
        }
        BaseAmbient a = sounds.GetAmbient(ambientName);
        if (a != null) {
            LoadAmbient(a);
            ambientPriority = true;
            return;
        }
        ambientPriority = false;
    }

    /// <summary>
    /// Follows the same replace-or-keep rule as LoadMusic. The same prefab keeps playing, while a
    /// different prefab or null fades the old loop out first.
    /// </summary>
    void LoadAmbient(BaseAmbient ambient) {
        if(ambient == null || (currentAmbient != null && currentAmbient.prefab != ambient)) {
            AmbientFadeOut();
            currentAmbient = null;
        }

        if(ambient != null && currentAmbient == null) {
         currentAmbient = Instantiate(ambient, transform);
            currentAmbient.prefab = ambient;
            currentAmbient.Play();
        }
    }

    void LoadAmbient(string ambientName) {
        BaseAmbient ambient = sounds.GetAmbient(ambientName);

        if (ambient == null || (currentAmbient != null && currentAmbient.prefab != ambient)) {
            AmbientFadeOut();
            currentAmbient = null;
        }

        if (ambient != null && currentAmbient == null) {
            currentAmbient = Instantiate(ambient, transform);
            currentAmbient.prefab = ambient;
            currentAmbient.Play();
        }
    }

    /// <summary>
    /// This only starts the fade. currentMusic still points at the instance, so callers that switch
    /// tracks set it to null themselves.
    /// </summary>
    public void MusicFadeOut() {
        if (currentMusic != null)
            currentMusic.FadeOut();
    }

    public void MusicFadeOut(float speed) {
        if (currentMusic != null)
            currentMusic.FadeOut(speed);
    }

    public void AmbientFadeOut() {
        if(currentAmbient != null)
            currentAmbient.FadeOut();
    }
    #region SFX functions

    /// <summary>
    /// A throttled or null prefab yields null, and nothing plays.
    /// </summary>
    public SFX SpawnAndPlay(SFX prefab, Vector3 worldPosition, bool ignoreDelay = false) {
        SFX instance = Spawn(prefab, worldPosition, ignoreDelay);
        if (instance != null)
            instance.Play();
        return instance;
    }

    public SFX SpawnAndPlay(string sfxName, Vector3 worldPosition, bool ignoreDelay = false) {
        var sfx = sounds.GetSFX(sfxName);
        if (sfx != null)
            return SpawnAndPlay(sfx, worldPosition, ignoreDelay);
        return null;
    }

    public SFX SpawnAndPlay(SFX prefab, Transform parent, bool ignoreDelay = false) {
        return SpawnAndPlay(prefab, parent, Vector2.zero, ignoreDelay);
    }

    public SFX SpawnAndPlay(SFX prefab, Transform parent, Vector2 offset, bool ignoreDelay = false) {
        SFX instance = Spawn(prefab, parent, offset, false);
        if (instance != null)
            instance.Play();

        return instance;
    }

    public SFX Spawn(string sfxName, Vector3 worldPosition, bool ignoreDelay = false) {
        var sfx = sounds.GetSFX(sfxName);
        if(sfx != null)
            return Spawn(sfx, worldPosition, ignoreDelay);
        return null;
    }

    /// <summary>
    /// Returns a positioned instance without starting it. A null return means the prefab is null or
    /// was spawned too recently.
    /// </summary>
    public SFX Spawn(SFX prefab, Vector3 worldPosition, bool ignoreDelay = false) {
        if (prefab == null) return null;
        //Looks for last spawn time of this SFX
        if (!lastPlayTimes.TryGetValue(prefab, out float lastTime)) {
            lastTime = 0;
        }

        // Looping effects and ignoreDelay skip the throttle. For example, with sfxSpawnDelay 0.1
        // and a last spawn at 5.0, a call at 5.05 returns null and a call at 5.2 spawns.
        if (ignoreDelay || prefab.Loop || Time.time > lastTime + audioSettings.sfxSpawnDelay) {
            SFX instance;
            // The queue is first-in, first-out, so the instance despawned earliest is reused
            // first.
            if (pool.TryGetValue(prefab, out Queue<SFX> queue) && queue.Count > 0) { //Looks for instanced sfx on pool and picks the first
                instance = queue.Dequeue();
            } else { //Instanciate new SFX since we don't have it
                instance = Instantiate(prefab);
                instance.prefab = prefab;
            }
            //Update last played time stat
            lastPlayTimes[prefab] = Time.time;
            // Only x and y come from the caller. The instance keeps its own z, which keeps its
            // depth.
            instance.transform.position = new Vector3(worldPosition.x, worldPosition.y, instance.transform.position.z);
            return instance;
        }
        return null;
    }

    public SFX Spawn(SFX prefab, Transform parent, bool ignoreDelay = false) {
        return Spawn(prefab, parent, Vector2.zero, ignoreDelay);
    }

    /// <summary>
    /// Attaches the instance to parent and places it at offset in the parent's local space. A
    /// reused instance keeps its current z.
    /// </summary>
    public SFX Spawn(SFX prefab, Transform parent, Vector2 offset, bool ignoreDelay = false) {
        //Looks for last spawn time of this SFX
        if (!lastPlayTimes.TryGetValue(prefab, out float lastTime)) {
            // -1 marks "no entry yet" so the bookkeeping below can use Add instead of the indexer.
            lastTime = -1;
        }
        if (ignoreDelay || prefab.Loop || Time.time > lastTime + audioSettings.sfxSpawnDelay) {
            SFX instance;
            if (pool.TryGetValue(prefab, out Queue<SFX> queue) && queue.Count > 0) { //Looks for instanced sfx on pool and picks the first
                instance = queue.Dequeue();
                instance.transform.SetParent(parent);
            } else { //Instanciate new SFX since we don't have it
                instance = Instantiate(prefab, parent); //it sets instance's parent
                instance.prefab = prefab;
            }
            //Update last played time stat
            if (lastTime == -1) {
                lastPlayTimes.Add(prefab, Time.time);
            } else {
                lastPlayTimes[prefab] = Time.time;
            }
            instance.transform.localPosition = new Vector3(offset.x, offset.y, instance.transform.localPosition.z);
            return instance;
        }
        return null;
    }

    /// <summary>
    /// Returns an instance to its prefab's queue, parented under the manager at local x and y zero.
    /// The queue is created on the first despawn of each prefab.
    /// </summary>
    public void Despawn(SFX instance) {
        instance.transform.SetParent(transform); //all instances are childs of the audiomanager object
        instance.transform.localPosition = new Vector3(0, 0, instance.transform.localPosition.z);
        //register instance in the queue again for future reutilization
        if (pool.TryGetValue(instance.prefab, out Queue<SFX> queue)) {
            queue.Enqueue(instance);
        } else {
            queue = new Queue<SFX>();
            queue.Enqueue(instance);
            pool.Add(instance.prefab, queue);
        }
    }
    #endregion
    #region Weapon sounds
    /// <summary>
    /// Returns the prefab, not an instance, for Spawn or SpawnAndPlay. Weapon types without a case
    /// give null.
    /// </summary>
    public SFX GetWeaponSwing(WeaponType weapon) {
        switch (weapon) {
            case WeaponType.Sword:
                return audioSettings.swordSwing;
            case WeaponType.GreatSword:
                return audioSettings.greatSwordSwing;
            case WeaponType.Hammer:
                return audioSettings.hammerSwing;
            case WeaponType.GreatHammer:
                return audioSettings.greatHammerSwing;
            case WeaponType.Spear:
                return audioSettings.spearSwing;
            default:
                return null;
        }
    }

    public SFX GetWeaponHit(WeaponType weapon) {
        switch (weapon) {
            case WeaponType.Sword:
                return audioSettings.swordHit;
            case WeaponType.GreatSword:
                return audioSettings.greatSwordHit;
            case WeaponType.Hammer:
                return audioSettings.hammerHit;
            case WeaponType.GreatHammer:
                return audioSettings.greatHammerHit;
            case WeaponType.Spear:
                return audioSettings.spearHit;
            default:
                return null;
        }
    }
    #endregion
    #region Interface SFX
    /// <summary>
    /// The instance is created with no parent and is not played. The caller starts it, and a null
    /// return means it was throttled.
    /// </summary>
    public SFX GetTextSound() {
        return Spawn(audioSettings.text, (Transform)null, false);
    }
    /// <summary>
    /// Interface sounds are played as children of the manager, at its position.
    /// </summary>
    public void MainMenuClick() {
        SpawnAndPlay(audioSettings.mainMenu, transform, true);
    }
    public void Click() {
        SpawnAndPlay(audioSettings.click, transform, true);
    }
    public void CharCreationClick() {
        SpawnAndPlay(audioSettings.charCreationClick, transform, true);
    }

    public void CraftClick() {
        SpawnAndPlay(audioSettings.craft, transform, true);
    }
    public void MouseOver() {
        SpawnAndPlay(audioSettings.mouseOver, transform, true);
    }
    public void SelectTab() {
        SpawnAndPlay(audioSettings.tabSelection, transform, true);
    }
    public void OpenWindow() {
        SpawnAndPlay(audioSettings.openWindow, transform, true);
    }
    public void CloseWindow() {
        SpawnAndPlay(audioSettings.closeWindow, transform, true);
    }
    public void DialogOpen() {
        SpawnAndPlay(audioSettings.dialogOpen, transform, true);
    }
    public void DialogClick() {
        SpawnAndPlay(audioSettings.dialogClick, transform, true);
    }
    #endregion

    #region Static
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so isActive is true only while a manager object is
    /// alive.
    /// </summary>
    static AudioManager instance;

    public static bool isActive {
        get {
            return instance != null;
        }
    }

    public static AudioManager Instance {
        get {
            return instance;
        }
    }
    #endregion
    #region Mono methods
    /// <summary>
    /// Awake runs before any Start, so other scripts can already reach Instance in their own Start.
    /// </summary>
    private void Awake() {
        instance = this;
    }

    public void OnDestroy() {
        instance = null;
    }
    #endregion
}
