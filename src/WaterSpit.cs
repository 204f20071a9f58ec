using UnityEngine;

/// <summary>
/// Splash particles of flowing water: EmitSpit throws drops in the flow's direction, more and
/// faster the bigger the flow; EmitAt sprinkles drops at a cell.
/// </summary>
public class WaterSpit : MonoBehaviour
{
    public ParticleSystem particles;
    public float speed = 2f;
    public int maxParticles = 6;

    private void Awake()
    {
        if (particles == null)
            particles = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Emits count drops at position, thrown upward.
    /// </summary>
    public void EmitAt(Vector3 position, int count)
    {
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        emitParams.position = position;
        emitParams.velocity = new Vector3(Random.Range(-0.5f, 0.5f), speed, 0);
        particles.Emit(emitParams, Mathf.Clamp(count, 1, maxParticles));
    }

    public void EmitSpit(ushort flow, Vector3 position, Direction direction)
    {
        EmitSpit(flow, position, direction, false, 1f, 1f);
    }

    /// <summary>
    /// One drop per 10 units of flow (at most maxParticles), thrown sideways in the flow's
    /// direction (down for a falling flow); inWater drops are scaled between minSize and maxSize.
    /// </summary>
    public void EmitSpit(ushort flow, Vector3 position, Direction direction, bool inWater, float minSize = 1f, float maxSize = 1f)
    {
        int count = Mathf.Clamp(flow / 10, 1, maxParticles);
        float force = speed * Mathf.Clamp01(flow / 100f + 0.2f);

        Vector3 velocity;
        switch (direction)
        {
            case Direction.Left:
                velocity = new Vector3(-force, force * 0.5f, 0);
                break;
            case Direction.Right:
                velocity = new Vector3(force, force * 0.5f, 0);
                break;
            case Direction.Up:
                velocity = new Vector3(0, force, 0);
                break;
            default:
                velocity = new Vector3(0, -force, 0);
                break;
        }

        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        emitParams.position = position;
        emitParams.velocity = velocity;
        if (inWater)
            emitParams.startSize = Random.Range(minSize, maxSize);
        particles.Emit(emitParams, count);
    }
}
