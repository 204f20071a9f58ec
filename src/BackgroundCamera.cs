/*
 * Makes this camera follow the main camera's x/y movement away from ReferencePosition, on top of
 * its own starting x/y. Its z depth is derived each frame from the main camera's orthographic
 * size.
 */
using UnityEngine;

public class BackgroundCamera : MonoBehaviour
{
    private Vector3 initialPosition;
    public Vector3 ReferencePosition;
    public float zOffset;

    private void Start()
    {
        GetComponent<Camera>().transparencySortMode = TransparencySortMode.Orthographic;
        initialPosition = new Vector3(transform.position.x, transform.position.y, 0);
    }

    private void Update()
    {
        var delta = Utils.CamMain.transform.position - ReferencePosition;
        // With s = orthographicSize + 10, z = -(s/2.5 × s/5 − 10) + zOffset, clamped to [-75, 0].
        // Example: size 5 gives s 15, then 6 × 3 = 18, so z = -8 with zOffset 0.
        transform.position = initialPosition + new Vector3(delta.x, delta.y, Mathf.Clamp(-((Utils.CamMain.orthographicSize + 10) / 2.5f * ((Utils.CamMain.orthographicSize + 10) / 5f) - 10) + zOffset, -75, 0));
    }
}
