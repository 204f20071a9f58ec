using UnityEngine;

public class Drawing
{
    public static Texture2D lineTex;

    public static void DrawLine(Rect rect) { DrawLine(rect, GUI.contentColor, 1.0f); }
    public static void DrawLine(Rect rect, Color color) { DrawLine(rect, color, 1.0f); }
    public static void DrawLine(Rect rect, float width) { DrawLine(rect, GUI.contentColor, width); }
    public static void DrawLine(Rect rect, Color color, float width) { DrawLine(new UnityEngine.Vector2(rect.x, rect.y), new UnityEngine.Vector2(rect.x + rect.width, rect.y + rect.height), color, width); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB) { DrawLine(pointA, pointB, GUI.contentColor, 1.0f); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color) { DrawLine(pointA, pointB, color, 1.0f); }
    public static void DrawLine(Vector2 pointA, Vector2 pointB, float width) { DrawLine(pointA, pointB, GUI.contentColor, width); }

    /// <summary>
    /// Must run during OnGUI. The shared one-pixel texture is recoloured on each call, and the GUI
    /// matrix is restored afterwards so the rotation never leaks into later GUI drawing.
    /// </summary>
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
        //Save the current GUI matrix, since we're going to make changes to it.
        Matrix4x4 matrix = GUI.matrix;

        // Generate a single pixel texture if it doesn't exist
        if (!lineTex) { lineTex = new Texture2D(1, 1, TextureFormat.RGBA32, false); }

        // Apply uploads the new pixel colour before the texture is drawn.
        lineTex.SetPixel(0, 0, color);
        lineTex.Apply();

        //Determine the angle of the line.
        float angle = Vector3.Angle(pointB - pointA, Vector2.right);

        //Vector3.Angle always returns a positive number.
        //If pointB is above pointA, then angle needs to be negative.
        if (pointA.x != pointB.x && pointA.y != pointB.y)
        {
            if (pointA.y > pointB.y) { angle = -angle; }
            // The drawn rect's length runs along +y, so the rotation is shifted by 90 degrees. For
            // example, A(0,0) to B(10,10) gives 45 − 90 = −45.
            angle -= 90.0f;

            //Finally, two get the job done, first the GUI needs to be rotated
            //around the pivot point (pointA) using the line's angle:
            GUIUtility.RotateAroundPivot(angle, pointA);

            //Then the line texture is drawn.
            //Since the GUI was rotated, the line gets drawn is angled.
            GUI.DrawTexture(new Rect(pointA.x - (width / 2.0f), pointA.y - (width / 2.0f),width, (pointA - pointB).magnitude), lineTex);
        }
        else if (pointA.x == pointB.x)
        {
            // Straight lines skip rotation. The thickness is centred with Ceil, so width 3 shifts
            // the rect by 2 pixels.
            GUI.DrawTexture(new Rect(pointA.x - Mathf.Ceil(width / 2.0f), pointA.y, width, pointB.y - pointA.y), lineTex);
        }
        else 
        {
            GUI.DrawTexture(new Rect(pointA.x, pointA.y - Mathf.Ceil(width / 2.0f), pointB.x - pointA.x,width), lineTex);
        }

        // put back the GUI matrix
        GUI.matrix = matrix;
    }
}
