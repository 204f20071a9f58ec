/*
 * Map tool that sets or clears the show-name flag on map cells. Selecting it turns on the ShowName
 * sorting layer. UpdatePlaceItem fills the shared toPlace dictionary with a single offset, and
 * UpdatePlaceMark previews either that offset or the current selection. PlaceItem and
 * PlaceSelection then write the flag at each key's signed coordinate. The isBack argument inverts
 * the written value, so the back action clears the flag where the front action sets it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class EditShowNameTool : MapTool
    {
        public override void Select()
        {
            base.Select();
            // Turns the name layer on each time the tool is picked, so the flags being placed are
            // visible.
            MapEditorManager.Instance.SetLayerVisibility(ChunkRenderer.SortingLayer.ShowName, true, true);
        }

        public override void PlaceItem(bool isBack)
        {
            // Keys in toPlace are offsets from the cell under the cursor, so they are added to
            // this position.
            Vector2i planetPosition = Region.Instance.GetPlanetPosition();
            foreach (KeyValuePair<int, MapBlockData> pair in MapEditorManager.Instance.toPlace)
            {
                Region.Instance.map.SetShowName(!isBack, planetPosition + Utils.ConvertToCoordSigned(pair.Key));
            }
        }

        public override void PlaceSelection(bool isBack)
        {
            // Selection keys are relative to the map origin, not to the cursor, unlike the toPlace
            // keys in PlaceItem.
            Vector2i origin = Region.Instance.map.origin;
            foreach (KeyValuePair<int, MapBlockData> pair in MapEditorManager.Instance.selection)
            {
                Region.Instance.map.SetShowName(!isBack, origin + Utils.ConvertToCoordSigned(pair.Key));
            }
        }

        public override void UpdatePlaceItem()
        {
            MapEditorManager.Instance.toPlace.Clear();

            // With an area of 1, minX = -(1/2) = 0 and maxX = 1. The loops below therefore run
            // once and add only the key for offset (0, 0).
            int areaX = 1;
            int minX = -(areaX / 2);
            int maxX = minX + areaX;
            int areaY = 1;
            int minY = -(areaY / 2);
            int maxY = minY + areaY;

            // One MapBlockData instance is shared by every key. PlaceItem reads only the keys.
            MapBlockData mapBlockData = new MapBlockData(2900);

            for (int x = minX; x < maxX; x++)
            {
                for (int y = minY; y < maxY; y++)
                {
                    MapEditorManager.Instance.toPlace.Add(Utils.ConvertToKeySigned(x, y), mapBlockData);
                }
            }
        }

        public override void UpdatePlaceMark()
        {
            // While a selection is being dragged or LeftControl is held, the preview shows the
            // selection instead of the brush.
            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftControl))
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            }
            else
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
            }
        }

        public override bool IsPlaceMarkAllowed
        {
            get
            {
                // Returns false only while a selection is being made with the right button. Every
                // other case allows the placemark.
                return MapEditorManager.Instance.Selecting && MapEditorManager.Instance.SelectButton == MapEditorManager.SelectingButton.Right ? false : true;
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
