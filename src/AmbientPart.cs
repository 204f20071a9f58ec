using System;

/// <summary>
/// One part of an AmbientComposite's timeline: starts at startTime and, if stop is set, ends at
/// stopTime. The instance is made from ambientPrefab the first time the part plays.
/// </summary>
[Serializable]
public class AmbientPart {
    public float startTime;
    public bool stop;
    public float stopTime;
    public bool fadeIn;
    public float fadeInSpeed = 0.5f;
    public bool fadeOut;
    public float fadeOutSpeed = 0.5f;
    public Ambient ambientPrefab;
    [NonSerialized]
    public Ambient ambientInstance;
}
