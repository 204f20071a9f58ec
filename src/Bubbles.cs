using UnityEngine;

/// <summary>
/// Air bubbles breathed out under water, drifting up and slightly to the side the swimmer faces.
/// </summary>
public class Bubbles : MonoBehaviour
{
    public ParticleSystem particles;
    public float riseSpeed = 1f;

    private void Awake()
    {
        if (particles == null)
            particles = GetComponent<ParticleSystem>();
    }

    public void EmitBubbles(int count, Vector3 position, Direction direction)
    {
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        emitParams.position = position;
        emitParams.velocity = new Vector3(direction == Direction.Left ? -0.2f : direction == Direction.Right ? 0.2f : 0f, riseSpeed, 0);
        particles.Emit(emitParams, count);
    }
}
