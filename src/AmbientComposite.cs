/*
 * Plays a timeline of ambient parts. A per-frame coroutine advances a clock, and as the clock
 * passes each part's start and stop times it creates the part's prefab instance under this object,
 * plays or fades it in, and later stops or fades it out. The created instance is stored back on
 * the part and reused. Stop and the fade-outs cancel the clock and can destroy this object, either
 * at once or after five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbientComposite : BaseAmbient {
    public List<AmbientPart> parts = new List<AmbientPart>();
    public bool destroyOnStop = true;
    float timer = 0;
    bool isPlaying = false;

    public override bool IsPlaying {
        get { return isPlaying; }
    }

    public override void Play() {
        timer = 0;
        isPlaying = true;
        StopAllCoroutines();
        StartCoroutine(DoPlay());
    }

    public override void Play(float offset) {
        // Starting the clock at offset makes every part whose startTime is at or below it start on
        // the first frame.
        timer = offset;
        isPlaying = true;
        StopAllCoroutines();
        StartCoroutine(DoPlay());
    }

    IEnumerator DoPlay() {
        while (true) {
            for (int i = 0; i < parts.Count; i++) {
                AmbientPart part = parts[i];
                // A part is started whenever the clock is past its start time, its instance is
                // missing or not playing, and its stop time, if it has one, is still ahead. An
                // instance that ends on its own is therefore started again on the next frame. With
                // start 2 and stop 10, a part plays from timer 2 and is never restarted after 10.
                if (timer >= part.startTime && (!part.ambientInstance || !part.ambientInstance.IsPlaying) &&
                    (!part.stop || part.stopTime > timer)) {
                    Instantiate(part);
                    if (part.fadeIn) {
                        part.ambientInstance.FadeIn(part.fadeInSpeed);
                    } else {
                        part.ambientInstance.Play();
                    }
                }
                if (part.stop && timer >=part.stopTime && part.ambientInstance && part.ambientInstance.IsPlaying) { 
                    if (part.fadeOut) {
                        part.ambientInstance.FadeOut(part.fadeOutSpeed);
                    } else {
                        part.ambientInstance.Stop();
                    }
                }
            }

            timer += Time.deltaTime;
            yield return null;
        }
    }

    public override void PlayDelayed(float delay) {
        StartCoroutine(DoPlayDelayed(delay));
    }

    IEnumerator DoPlayDelayed(float delay) {
        yield return new WaitForSeconds(delay);
        Play();
    }

    public override void Stop() {
        StopAllCoroutines();
        isPlaying = false;
        for (int i = 0; i < parts.Count; i++) {
            if (parts[i].ambientInstance && parts[i].ambientInstance.IsPlaying) {
                parts[i].ambientInstance.Stop();
            }
        }
        if (destroyOnStop) {
            Destroy(gameObject);
        }
    }

    public override void FadeIn() {
        Play();
    }

    public override void FadeOut() {
        StopAllCoroutines();
        for (int i = 0; i < parts.Count; i++) {
            if (parts[i].ambientInstance && parts[i].ambientInstance.IsPlaying) {
                parts[i].ambientInstance.FadeOut();
            }
        }
        isPlaying = false;
        if (destroyOnStop) {
            StartCoroutine(DoDestroy());
        }
    }

    public override void FadeOut(float speed) {
        StopAllCoroutines();
        for (int i = 0; i < parts.Count; i++) {
            if (parts[i].ambientInstance) {
                parts[i].ambientInstance.FadeOut(speed);
            }
        }
        isPlaying = false;
        if (destroyOnStop) {
            StartCoroutine(DoDestroy());
        }
    }

    /// <summary>
    /// Five seconds lets a fade from volume 1 finish at speeds of 0.2 or more.
    /// </summary>
    IEnumerator DoDestroy() {
        yield return new WaitForSeconds(5f);
        Destroy(gameObject);
    }

    protected virtual void Instantiate(AmbientPart part) {
        if (part.ambientInstance == null) {
            part.ambientInstance = Instantiate(part.ambientPrefab);
            part.ambientInstance.transform.SetParent(transform);
        }
    }
}
