/*
 * Maps the mouse screen position to world space, dropping z.
 */
using UnityEngine;

public static class BlockRaycast
{
    public static Vector2 GetWorldCoordinates()
    {
        return Utils.CamMain.ScreenToWorldPoint(Input.mousePosition);
    }
}
