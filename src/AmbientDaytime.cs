/*
 * Layers dawn, day and night ambients by the in-game hour. A per-frame coroutine reads the hour
 * from TimeManager and the three time ranges from the AudioManager settings. It creates each
 * layer's instance under this object when the layer's range begins, sets its volume from where the
 * hour falls in that range, and stops it outside the range. The volume ramps use neighbouring
 * ranges' bounds, so where ranges overlap one layer rises while another falls. Without both a day
 * and a night prefab, only the dawn ambient is created and faded in. Stop and the fade-outs end
 * the coroutine and can destroy this object, either at once or after five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbientDaytime : BaseAmbient {
    public Ambient dawn, day, night;
    public bool destroyOnStop = true;
    private Ambient dawnInstance, dayInstance, nightInstance;
    bool isPlaying = false;

    public override bool IsPlaying {
        get { return isPlaying; }
    }

    public override void Play() {
        isPlaying = true;
        StopAllCoroutines();
        // A missing day or night prefab falls back to dawn alone, faded in through Ambient.FadeIn
        // rather than the hour-driven loop.
        if (!day || !night) {
            if (!dawnInstance) {
                dawnInstance = Instantiate(dawn, transform);
            }
            dawnInstance.FadeIn();
        } else {
            StartCoroutine(DoPlay());
        }
    }

    public override void Play(float offset) {
        isPlaying = true;
        StopAllCoroutines();
        if (!day || !night) {
            if (!dawnInstance) {
                dawnInstance = Instantiate(dawn, transform);
            }
            dawnInstance.FadeIn();
        } else {
            StartCoroutine(DoPlay());
        }
    }

    IEnumerator DoPlay() {
        // This is a local, so every Play restarts the half-second ramp applied to each layer's
        // volume below.
        float timer = 0;
        while (true) {
            float dawnVolume, dayVolume, nightVolume;
            float currentHour = TimeManager.Instance.Hour;

            // Take example settings of dawn 5 to 8, night ending at 6 and day starting at 7. Hour
            // 5.5 gets the rising ramp toward night's end, hour 6.5 gets full MaxVolume, and hour
            // 7.5 gets the falling ramp from day start to dawn end.
            if (currentHour >= AudioManager.Instance.audioSettings.dawnTime.start && currentHour <= AudioManager.Instance.audioSettings.dawnTime.end) {
                // An instance that Stop destroyed reads as false here through Unity's object
                // check, so it is created again.
                if (!dawnInstance) {
                    dawnInstance = Instantiate(dawn, transform);
                }

                if (currentHour < AudioManager.Instance.audioSettings.dayTime.start) {
                    if (currentHour < AudioManager.Instance.audioSettings.nightTime.end) {
                        dawnVolume = Utils.Normalize(currentHour, AudioManager.Instance.audioSettings.dawnTime.start,
                            AudioManager.Instance.audioSettings.nightTime.end);
                    } else {
                        dawnVolume = dawnInstance.MaxVolume;
                    }
                } else {
                    dawnVolume = 1 - Utils.Normalize(currentHour, AudioManager.Instance.audioSettings.dayTime.start,
                        AudioManager.Instance.audioSettings.dawnTime.end);
                }
                // timer, normalized over half a second, scales the layer's level. Mathf.Lerp
                // clamps that factor to 0..1, so the volume never exceeds dawnVolume.
                dawnInstance.Volume = Mathf.Lerp(0, dawnVolume, Utils.Normalize(timer, 0, 0.5f));
                if (!dawnInstance.IsPlaying) {
                    dawnInstance.Play();
                }
            } else if (dawnInstance && dawnInstance.IsPlaying) {
                dawnInstance.Stop();
            }

            // The day layer mirrors dawn: it rises while the hour is before dawn's end, stays full
            // until night starts, then falls toward day's end.
            if (currentHour >= AudioManager.Instance.audioSettings.dayTime.start && currentHour <= AudioManager.Instance.audioSettings.dayTime.end) {
                if (!dayInstance) {
                    dayInstance = Instantiate(day, transform);
                }

                if (currentHour < AudioManager.Instance.audioSettings.nightTime.start) {
                    if (currentHour < AudioManager.Instance.audioSettings.dawnTime.end) {
                        dayVolume = Utils.Normalize(currentHour, AudioManager.Instance.audioSettings.dayTime.start,
                            AudioManager.Instance.audioSettings.dawnTime.end);
                    } else {
                        dayVolume = dayInstance.MaxVolume;
                    }
                } else {
                    dayVolume = 1 - Utils.Normalize(currentHour, AudioManager.Instance.audioSettings.nightTime.start,
                        AudioManager.Instance.audioSettings.dayTime.end);
                }
                dayInstance.Volume = Mathf.Lerp(0, dayVolume, Utils.Normalize(timer, 0, 0.5f));
                if (!dayInstance.IsPlaying) {
                    dayInstance.Play();
                }
            } else if (dayInstance && dayInstance.IsPlaying) {
                dayInstance.Stop();
            }

            // OR lets the night range wrap past midnight: with night 20 to 6, hours 22 and 3 both
            // match.
            if (currentHour >= AudioManager.Instance.audioSettings.nightTime.start || currentHour <= AudioManager.Instance.audioSettings.nightTime.end) {
                if (!nightInstance) {
                    nightInstance = Instantiate(night, transform);
                }

                // Outside the dawn range, night either rises across its overlap with the day range
                // or plays at full volume. Inside the dawn range, night falls from dawn start to
                // night end.
                if (currentHour < AudioManager.Instance.audioSettings.dawnTime.start || currentHour > AudioManager.Instance.audioSettings.dawnTime.end) {
                    if (currentHour < AudioManager.Instance.audioSettings.dayTime.end && currentHour > AudioManager.Instance.audioSettings.dayTime.start) {
                        nightVolume = Utils.Normalize(currentHour, AudioManager.Instance.audioSettings.nightTime.start,
                            AudioManager.Instance.audioSettings.dayTime.end);
                    } else {
                        nightVolume = nightInstance.MaxVolume;
                    }
                } else {
                    nightVolume = 1 - Utils.Normalize(currentHour, AudioManager.Instance.audioSettings.dawnTime.start,
                        AudioManager.Instance.audioSettings.nightTime.end);
                }
                nightInstance.Volume = Mathf.Lerp(0, nightVolume, Utils.Normalize(timer, 0, 0.5f));
                if (!nightInstance.IsPlaying) {
                    nightInstance.Play();
                }
            } else if (nightInstance && nightInstance.IsPlaying) {
                nightInstance.Stop();
            }
            // timer advances after the yield, so the first pass of the loop runs with timer at 0.
            yield return null;
            timer += Time.deltaTime;
        }
    }

    public override void PlayDelayed(float delay) {
        // Unlike Play, this doesn't cancel running coroutines; Play does that once the delay ends.
        StartCoroutine(DoPlayDelayed(delay));
    }

    IEnumerator DoPlayDelayed(float delay) {
        yield return new WaitForSeconds(delay);
        Play();
    }

    public override void Stop() {
        StopAllCoroutines();
        isPlaying = false;
        if (dawnInstance && dawnInstance.IsPlaying) {
            dawnInstance.Stop();
        }
        if (dayInstance && dayInstance.IsPlaying) {
            dayInstance.Stop();
        }
        if (nightInstance && nightInstance.IsPlaying) {
            nightInstance.Stop();
        }
        if (destroyOnStop) {
            Destroy(gameObject);
        }
    }

    public override void FadeIn() {
        Play();
    }

    public override void FadeOut() {
        // Only layers that are currently playing are faded; silent or missing ones are left alone.
        StopAllCoroutines();

        if (dawnInstance && dawnInstance.IsPlaying) {
            dawnInstance.FadeOut();
        }
        if (dayInstance && dayInstance.IsPlaying) {
            dayInstance.FadeOut();
        }
        if (nightInstance && nightInstance.IsPlaying) {
            nightInstance.FadeOut();
        }
        isPlaying = false;
        if (destroyOnStop) {
            StartCoroutine(DoDestroy());
        }
    }

    public override void FadeOut(float speed) {
        StopAllCoroutines();

        if (dawnInstance && dawnInstance.IsPlaying) {
            dawnInstance.FadeOut(speed);
        }
        if (dayInstance && dayInstance.IsPlaying) {
            dayInstance.FadeOut(speed);
        }
        if (nightInstance && nightInstance.IsPlaying) {
            nightInstance.FadeOut(speed);
        }
        isPlaying = false;
        if (destroyOnStop) {
            StartCoroutine(DoDestroy());
        }
    }

    /// <summary>
    /// Five seconds leaves room for the layers' fade-outs before the child instances go with this
    /// object.
    /// </summary>
    IEnumerator DoDestroy() {
        yield return new WaitForSeconds(5f);
        Destroy(gameObject);
    }
}
