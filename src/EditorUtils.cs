/*
 * Converts a length between world units and screen pixels for the rendering camera at depth z, by
 * projecting two points size apart along x and subtracting their x values.
 */
using UnityEngine;

public class EditorUtils
{
    public static float WorldToScreenSize(float size, float z)
    {
        var step1 = new Vector3(0, 0, z);
        var step2 = new Vector3(size + 0, 0, z);

        return Camera.current.WorldToScreenPoint(step2).x - Camera.current.WorldToScreenPoint(step1).x;
    }

    public static float ScreenToWorldSize(float size, float z)
    {
        var step1 = new Vector3(0, 0, z);
        var step2 = new Vector3(size + 0, 0, z);

        return Camera.current.ScreenToWorldPoint(step2).x - Camera.current.ScreenToWorldPoint(step1).x;
    }
}
