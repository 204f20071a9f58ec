using UnityEngine;

/// <summary>
/// World map camera: glides to the region whose info panel is open, and back to where it rested
/// when the panel closes.
/// </summary>
public class WorldMapCamera : MonoBehaviour
{
    [HideInInspector]
    public WorldMapRegion regionTarget;
    public float smoothTime = 0.4f;

    private Vector3 restPosition;
    private Vector3 velocity;

    void Start()
    {
        restPosition = transform.position;
    }

    void LateUpdate()
    {
        Vector3 target = restPosition;
        if (regionTarget)
        {
            target = regionTarget.transform.position;
            target.z = restPosition.z;
        }
        transform.position = Vector3.SmoothDamp(transform.position, target, ref velocity, smoothTime);
    }
}
