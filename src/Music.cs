/*
 * Plays, stops and fades one music track on its AudioSource. Awake records the source's starting
 * volume as the fade-in target. Each FadeIn or FadeOut overload first stops any running fade, so
 * two fades never fight over the volume. A finished fade-out calls Stop, which destroys the
 * object.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(AudioSource))]
public class Music : MonoBehaviour
{
    public AudioSource source;
    public bool destroyOnStop = false;
    [HideInInspector]
    public Music prefab;
    /// <summary>
    /// Fade-in target, taken once in Awake; fades change source.volume but never this field.
    /// </summary>
    private float volume;

    void Awake()
    {
        volume = source.volume;
    }

    public virtual void Play()
    {
        source.Play();
    }
    public virtual void PlayDelayed(float delay)
    {
        source.PlayDelayed(delay);
    }
    public virtual void Stop()
    {
        source.Stop();
        // Destroying the GameObject means this instance cannot be replayed after Stop or a
        // completed fade-out.
        Destroy(gameObject);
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

    public virtual void FadeIn()
    {
        StopAllCoroutines();
        StartCoroutine(DoFadeIn(.5f, 0f));
    }
    public virtual void FadeIn(float speed)
    {
        StopAllCoroutines();
        StartCoroutine(DoFadeIn(speed, 0f));
    }
    public virtual void FadeIn(float speed, float delay)
    {
        StopAllCoroutines();
        StartCoroutine(DoFadeIn(speed, delay));
    }
    IEnumerator DoFadeIn(float speed, float delay)
    {
        yield return new WaitForSeconds(delay);

        source.volume = 0f;
        Play();

        float timer = 0f;
        while (source.volume < volume)
        {
            // Lerp clamps t to 0..1, so the loop ends once timer reaches 1. At speed 0.5 that
            // takes 2 seconds, and after 1 second a target of 0.8 gives 0.4.
            source.volume = Mathf.Lerp(0f, volume, (timer += Time.deltaTime * speed));

            yield return null;
        }
    }

    public virtual void FadeOut()
    {
        StopAllCoroutines();
        StartCoroutine(DoFadeOut(.5f));
    }
    public virtual void FadeOut(float speed)
    {
        StopAllCoroutines();
        StartCoroutine(DoFadeOut(speed));
    }
    IEnumerator DoFadeOut(float speed)
    {
        while(source.volume > 0f)
        {
            // The volume drops linearly, so from 1 at speed 0.5 it reaches zero after about 2
            // seconds.
            source.volume -= Time.deltaTime * speed;

            yield return null;
        }

        Stop();
    }
}
