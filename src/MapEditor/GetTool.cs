/*
 * One-shot tool that reports a clicked cell. A left click passes the cursor cell, relative to the
 * map origin, to the action callback and then switches back to the select tool. A right click
 * switches back without calling it.
 */
using System;
using UnityEngine;

namespace MapEditor
{
    public class GetTool : MapTool
    {
        public Action<Vector2i> action;
        public SelectTool selectTool;

        public override void PlaceItem(bool isBack)
        {
            // GetMouseButtonDown is true only in the frame the button goes down, so holding the
            // button does not repeat the action.
            if (Input.GetMouseButtonDown(0))
            {
                Vector2i planetPosition = Region.Instance.GetPlanetPosition();
                // Subtracting the origin turns the planet position into a map-relative coordinate.
                this.action(planetPosition - Region.Instance.map.origin);
                this.selectTool.Select();
            }
            else if (Input.GetMouseButtonDown(1))
            {
                this.selectTool.Select();
            }
        }
    }
}
