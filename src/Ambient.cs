/*
 * Wraps one AudioSource as a BaseAmbient, passing playback calls to it and running fades as
 * coroutines that step its volume each frame between zero and the level captured at Awake. Every
 * fade first stops all running coroutines, so a new fade cancels the one already running.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class Ambient : BaseAmbient {
    [HideInInspector]
    public AudioSource source;
    public bool destroyOnStop = false;
    float maxVolume;

    public float MaxVolume {
        get { return maxVolume; }
    }

    public float Volume {
        get { return source.volume; }
        set { source.volume = value; }
    }

    void Awake() {
        // The source's volume at wake-up becomes the level that fade-ins climb back to.
        maxVolume = source.volume;
    }

    public override void Play() {
        source.Play();
    }

    public override void Play(float offset) {
        source.Play();
    }

    public override void PlayDelayed(float delay) {
        source.PlayDelayed(delay);
    }

    public override void Stop() {
        source.Stop();
        if (destroyOnStop) {
            source.clip.UnloadAudioData();
            Destroy(gameObject);
        }
    }

    public virtual bool Loop {
        get { return source.loop; }
        set { source.loop = value; }
    }

    public override bool IsPlaying {
        get { return source.isPlaying; }
    }

    public override void FadeIn() {
        StopAllCoroutines();
        StartCoroutine(DoFadeIn());
    }

    public virtual void FadeIn(float speed) {
        StopAllCoroutines();
        StartCoroutine(DoFadeIn(speed));
    }

    /// <summary>
    /// timer grows by deltaTime times speed and Lerp clamps it at 1, so at the default 0.5 the fade
    /// lasts about two seconds.
    /// </summary>
    IEnumerator DoFadeIn(float speed = 0.5f) {
        Volume = 0;
        Play();
        float timer = 0;
        while (source.volume < maxVolume) {
            Volume = Mathf.Lerp(0, maxVolume, timer += (Time.deltaTime * speed));
            yield return null;
        }
    }

    /// <summary>
    /// Like the other overloads this one stops a running fade-in before fading out.
    /// </summary>
    public override void FadeOut() {
        StopAllCoroutines();
        if (IsPlaying)
            StartCoroutine(DoFadeOut());
    }

    public override void FadeOut(float speed) {
        StopAllCoroutines();
        if (IsPlaying)
            StartCoroutine(DoFadeOut(speed));
    }

    /// <summary>
    /// From volume 1 at speed 0.5 this reaches zero in about two seconds, then calls Stop, which
    /// may destroy the object.
    /// </summary>
    IEnumerator DoFadeOut(float speed = 0.5f) {
        while (source.volume > 0) {
            source.volume = Mathf.Clamp01(source.volume - (Time.deltaTime * speed));
            yield return null;
        }
        Stop();
    }
}
