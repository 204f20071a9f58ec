/*
 * Plays one sound effect from a list of clips and hands itself back to AudioManager through
 * Despawn when done. The first play runs Init, which sets the first clip and applies 2D or 3D
 * settings. Each play may then pick a random clip. Non-looping sounds despawn after the clip's
 * length, while Stop and a finished fade-out despawn directly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

[DisallowMultipleComponent]
[RequireComponent(typeof(AudioSource))]
public class SFX : MonoBehaviour
{
    [HideInInspector]
    public AudioSource source;
    [HideInInspector]
    public SFX prefab;
    public List<AudioClip> clips;

    public Attenuation3D attenuation;

    /// <summary>
    /// Lets SetRandomClip run Init only once, on the first play.
    /// </summary>
    private bool initialized = false;
    void Init()
    {
        // The clips list must hold at least one entry, because this read throws on an empty list.
        source.clip = clips[0];

        switch(attenuation)
        {
            case Attenuation3D.a2D:
                source.spatialBlend = 0f;
                break;

            case Attenuation3D.a3D:
                source.spatialBlend = 1f;
                // 3D sounds copy their spread and distance range from AudioManager's shared
                // settings.
                source.spread = AudioManager.Instance.audioSettings.spread;
                source.minDistance = AudioManager.Instance.audioSettings.minDistance;
                source.maxDistance = AudioManager.Instance.audioSettings.maxDistance;
                source.rolloffMode = AudioRolloffMode.Logarithmic;
                break;
        }

        initialized = true;
    }

    public virtual void Play()
    {
        SetRandomClip();

        if(source.clip != null)
        {
            source.Play();

            if (!Loop)
                StartCoroutine(DespawnDelay(source.clip.length));
        }
        else
        {
            // With no clip, the object goes straight back to the manager without playing.
            AudioManager.Instance.Despawn(this);
        }
    }
    public virtual void Play(bool fadeIn)
    {
        SetRandomClip();

        if (source.clip != null)
        {
            // Keeps the configured volume as the fade target and starts playback from silence.
            float vol = source.volume;
            source.volume = 0f;
            source.Play();
            StartCoroutine(DoFadeIn((vol)));

            if (!Loop)
                StartCoroutine(DespawnDelay(source.clip.length));
        }
        else
        {
            AudioManager.Instance.Despawn(this);
        }
    }
    IEnumerator DoFadeIn(float toVolume)
    {
        float t = 0f;
        while (source.volume < toVolume)
        {
            // t rises by 2 per second, so the fade lasts 0.5 seconds; a target of 0.6 reaches 0.3
            // after 0.25 seconds.
            t += Time.deltaTime * 2f;

            source.volume = Mathf.Lerp(0, toVolume, t);

            yield return null;
        }
    }
    IEnumerator DoFadeOut()
    {
        float t = 0f;
        var vol = source.volume;
        while (source.volume > 0f)
        {
            t += Time.deltaTime * 2f;

            // Fades from the volume at fade start down to zero over 0.5 seconds, since Lerp clamps
            // t at 1.
            source.volume = Mathf.Lerp(vol, 0, t);

            yield return null;
        }
        source.Stop();
        AudioManager.Instance.Despawn(this);

    }
    public virtual void PlayDelayed(float delay)
    {
        SetRandomClip();

        if(source.clip != null)
        {
            source.PlayDelayed(delay);

            if (!Loop)
                StartCoroutine(DespawnDelay(source.clip.length + delay));
        }
        else
        {
            AudioManager.Instance.Despawn(this);
        }
    }
    public virtual void Stop()
    {
        // When nothing is playing, this does nothing at all, so Despawn is not called here.
        if(source.isPlaying)
        {
            source.Stop();
            StopAllCoroutines();
            AudioManager.Instance.Despawn(this);
        }
    }
    public virtual void Stop(bool fadeOut)
    {
        if (source.isPlaying)
        {
            // Cancels pending despawn and fade-in coroutines so that only the fade-out despawns
            // the object.
            StopAllCoroutines();

            StartCoroutine(DoFadeOut());

        }
    }
    public virtual bool Loop
    {
        get { return source.loop; }
        set { source.loop = value; }
    }
    public virtual bool IsPlaying
    {
        get { return source.isPlaying; }
    }
    protected virtual void SetRandomClip()
    {
        if (!initialized)
            Init();

        // Random.Range on ints excludes its maximum, so every index from 0 to Count-1 can be
        // picked.
        if(clips.Count > 1)
            source.clip = clips[Random.Range(0, clips.Count)];
    }

    IEnumerator DespawnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        AudioManager.Instance.Despawn(this);
    }

}

public enum Attenuation3D
{
    a2D,
    a3D
}
