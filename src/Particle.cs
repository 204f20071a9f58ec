/*
 * Wraps one of three effect kinds (a Particle Playground system, a Unity ParticleSystem or a plain
 * GameObject) behind Play and Stop, and ends each use by destroying the object or passing it to
 * ParticleManager.Instance.Despawn. Each delayed coroutine records despawnGeneration when it
 * starts and does nothing if a despawn has advanced it in the meantime.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ParticlePlayground;

public class Particle : MonoBehaviour {
    public enum ParticleType { PlaygroundParticles, ParticleSystem, GameObject }
    [HideInInspector] public Particle prefab;
    public ParticleType type;
    public bool autoStop;
    public float autoStopDelay;
    public float timeToDespawn;
    public SFX sound;
    PlaygroundParticlesC playground;
    ParticleSystem partSystem;
    [HideInInspector]
    public WorldItem worldItem;

    public bool destroy = false;

    int despawnGeneration;

    /// <summary>
    /// Caches the component that Play and Stop use for the chosen type; the GameObject type needs
    /// none.
    /// </summary>
    void Awake () {
        switch (this.type) {
            case ParticleType.PlaygroundParticles:
                this.playground = this.GetComponent<PlaygroundParticlesC>();
                break;
            case ParticleType.ParticleSystem:
                this.partSystem = this.GetComponentInChildren<ParticleSystem>();
                break;
        }
    }

    /// <summary>
    /// Non-looping systems schedule their own despawn after timeToDespawn, while looping systems
    /// and the GameObject type stay out until Despawn is called. The sound plays only for the
    /// ParticleSystem type.
    /// </summary>
    public void Play () {
        switch (this.type) {
            case ParticleType.PlaygroundParticles:
                this.playground.Emit(true);
                if (!this.playground.loop)
                    Despawn(this.timeToDespawn);
                break;
            case ParticleType.ParticleSystem:
                this.partSystem.Play();
                if (sound)
                    AudioManager.Instance.SpawnAndPlay(sound, transform, false);
                if (!this.partSystem.main.loop)
                    Despawn(this.timeToDespawn);
                break;
            case ParticleType.GameObject:
                this.gameObject.SetActive(true);
                break;
        }
        // The autoStop coroutine is dropped by any despawn that happens first, so the pending stop
        // never reaches a reused particle.
        if (autoStop)
            StartCoroutine(StopDelayed(autoStopDelay));
    }

    IEnumerator StopDelayed(float delay) {
        int generation = this.despawnGeneration;
        yield return new WaitForSeconds(delay);
        if (generation != this.despawnGeneration)
            yield break;
        Stop();
    }

    public void Stop () {
        switch (this.type) {
            case ParticleType.PlaygroundParticles:
                this.playground.Emit(false);
                break;
            case ParticleType.ParticleSystem:
                this.partSystem.Stop();
                break;
            case ParticleType.GameObject:
                this.gameObject.SetActive(false);
                break;
        }
    }

    public void NormalRotation () {
        this.transform.eulerAngles = Vector3.zero;
    }

    public void InvertedRotation () {
        this.transform.eulerAngles = new Vector3(180, -180);
    }

    public void Despawn () {
        StartCoroutine(DoDespawn(0f));
    }

    public void Despawn (float delay) {
        StartCoroutine(DoDespawn(delay));
    }

    /// <summary>
    /// When several despawns are pending, the first to finish wins. Despawn(2) followed by
    /// Despawn(0) lets the zero-delay call raise the generation from 0 to 1, so the two-second call
    /// sees a changed value and exits.
    /// </summary>
    IEnumerator DoDespawn (float delay) {
        int generation = this.despawnGeneration;
        yield return new WaitForSeconds(delay);
        if (generation != this.despawnGeneration)
            yield break;
        this.despawnGeneration++;
        Stop();
        // With destroy set the object is removed; otherwise the manager takes it back for reuse.
        if (this.destroy)
            Destroy(this.gameObject);
        else
            ParticleManager.Instance.Despawn(this);
    }

}
