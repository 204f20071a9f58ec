/*
 * Computes the world-space box an orthographic camera shows, centred on the camera's position,
 * with zero depth.
 */
using UnityEngine;

public static class CameraExtensions
{
    public static Bounds OrthographicBounds(this Camera camera)
    {
        // The screen's aspect is used, not the camera's own, so a 1920x1080 screen with
        // orthographicSize 5 gives a box 17.78 wide and 10 high.
        float screenAspect = (float)Screen.width / (float)Screen.height;
        float cameraHeight = camera.orthographicSize * 2f;
        return new Bounds(
            camera.transform.position,
            new Vector3(cameraHeight * screenAspect, cameraHeight));
    }
}
