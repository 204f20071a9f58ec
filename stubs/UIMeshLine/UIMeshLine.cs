// Stand-in for the UIMeshLine UI line component (UIMeshLine, LinePoint): holds its points, draws nothing.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public struct LinePoint
{
    public Vector2 point;
    public Vector2 prvCurvePoint;
    public Vector2 nextCurvePoint;
}

public class UIMeshLine : Graphic
{
    public List<LinePoint> points = new List<LinePoint>();

    public LinePoint GetPointInfo(int index)
    {
        return index < points.Count ? points[index] : default(LinePoint);
    }

    public void SetPointInfo(int index, LinePoint info)
    {
        while (points.Count <= index)
            points.Add(default(LinePoint));
        points[index] = info;
    }
}
