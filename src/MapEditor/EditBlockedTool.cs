/*
 * Sets or clears the Blocked flag on map cells. Select shows the Blocked layer. UpdatePlaceItem
 * fills the shared toPlace brush with cell offsets, and PlaceItem applies those offsets at the
 * planet position. PlaceSelection applies the current selection at the map origin. A front
 * placement passes true to SetBlocked and a back placement passes false.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class EditBlockedTool : MapTool
    {
        public override void Select()
        {
            base.Select();
            MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.Blocked, true, true);
        }

        public override void PlaceItem(bool isBack)
        {
            Vector2i origin = Region.Instance.GetPlanetPosition();
            foreach (KeyValuePair<int, MapBlockData> place in MapEditorManager.Instance.toPlace)
            {
                // Each key is decoded into a signed cell offset and added to the planet position.
                Region.Instance.map.SetBlocked(!isBack, origin + Utils.ConvertToCoordSigned(place.Key));
            }
        }

        public override void PlaceSelection(bool isBack)
        {
            // Uses the map's origin rather than GetPlanetPosition, since selection keys are
            // offsets from that point.
            Vector2i origin = Region.Instance.map.origin;
            foreach (KeyValuePair<int, MapBlockData> place in MapEditorManager.Instance.selection)
            {
                Region.Instance.map.SetBlocked(!isBack, origin + Utils.ConvertToCoordSigned(place.Key));
            }
        }

        /// <summary>
        /// Builds a brush centred on (0,0). With width 1, startX = -(1/2) = 0 and the end bound is
        /// 1, so only x = 0 is covered; a width of 3 would cover -1 to 1. Every entry shares the
        /// same MapBlockData instance.
        /// </summary>
        public override void UpdatePlaceItem()
        {
            MapEditorManager.Instance.toPlace.Clear();
            int width = 1;
            int startX = -(width / 2);
            width += startX;
            int height = 1;
            int startY = -(height / 2);
            height += startY;
            MapBlockData toPlace = new MapBlockData(2900);
            for (int x = startX; x < width; x++)
            {
                for (int y = startY; y < height; y++)
                {
                    MapEditorManager.Instance.toPlace.Add(Utils.ConvertToKeySigned(x, y), toPlace);
                }
            }
        }

        /// <summary>
        /// While selecting or while LeftControl is held, the placemark shows the selection;
        /// otherwise it shows the brush.
        /// </summary>
        public override void UpdatePlaceMark()
        {
            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftControl))
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            }
            else
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
            }
        }

        /// <summary>
        /// Hidden only during a selection made with the right button.
        /// </summary>
        public override bool IsPlaceMarkAllowed
        {
            get
            {
                if (MapEditorManager.Instance.Selecting && MapEditorManager.Instance.SelectButton == MapEditorManager.SelectingButton.Right)
                {
                    return false;
                }
                return true;
            }
        }

        public override bool ShouldShowPlaceMark
        {
            get
            {
                return true;
            }
        }
    }
}
