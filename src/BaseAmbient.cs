using UnityEngine;

/// <summary>
/// Base of every ambient sound: a single loop (Ambient), a timeline of parts (AmbientComposite) or
/// a sound per time of day (AmbientDaytime). AudioManager keeps the prefab an instance was made from.
/// </summary>
public abstract class BaseAmbient : MonoBehaviour {
    [HideInInspector]
    public BaseAmbient prefab;

    public abstract bool IsPlaying { get; }

    public abstract void Play();

    public abstract void Play(float offset);

    public abstract void PlayDelayed(float delay);

    public abstract void Stop();

    public abstract void FadeIn();

    public abstract void FadeOut();

    public abstract void FadeOut(float speed);
}
