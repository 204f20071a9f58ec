/*
 * Copies the selected map cells into a reusable stamp and paints that stamp elsewhere.
 * PlaceSelection reads each selected cell from the region map, keeps only the layers enabled in
 * the layer selection, and stores them under a key relative to the selection's center. PlaceItem
 * adds those relative positions to Region's current planet position and writes each nonzero layer
 * back into the map, following the fill/overlap mode. UpdatePlaceMark previews either the raw
 * selection or the stamp.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    public class StampTool : MapTool
    {
        public FillOverlap fillOverlap;
        public LayerSelection layers;

        /// <summary>
        /// Keys are signed cell keys of offsets from the selection center. The stamp holds only
        /// cells where at least one enabled layer was copied, and it is rebuilt on every
        /// PlaceSelection.
        /// </summary>
        Dictionary<int, MapBlockData> stamp = new Dictionary<int, MapBlockData>();

        public override void Init(MapTools mapTools)
        {
            base.Init(mapTools);

            fillOverlap.Init(mapTools);
            layers.Init(mapTools);
        }


        public override void PlaceSelection(bool isBack)
        {
            // Clearing first makes a new selection replace the stamp instead of merging with it,
            // and keeps Add from meeting a key that is already present.
            stamp.Clear();

            MapEditorManager.Instance.SelectionFromTo(out Vector2i from, out Vector2i to);
            // The center uses integer division. For example, a selection from (2,4) to (7,9) gives
            // offset (4,6), so cell (7,9) is stored at (3,3) and cell (2,4) at (-2,-2).
            Vector2i offset = new Vector2i((from.x + to.x) / 2, (from.y + to.y) / 2);

            foreach (KeyValuePair<int, MapBlockData> data in MapEditorManager.Instance.selection)
            {
                // The cell is looked up in the map by the selection key, so the stamp reflects the
                // map's current contents.
                Region.Instance.map.map.TryGetValue(data.Key, out MapBlockData value);
                MapBlockData newValue = new MapBlockData();

                // A front block of 2801 is never copied, even when the front layer is enabled.
                if (layers.front && value.block != 2801)
                {
                    newValue.block = value.block;
                }
                if (layers.back)
                {
                    newValue.backBlock = value.backBlock;
                }
                if (layers.coverage)
                {
                    newValue.coverage = value.coverage;
                }
                if (layers.ore)
                {
                    newValue.ore = value.ore;
                }
                if (layers.liquid)
                {
                    newValue.liquid = value.liquid;
                    newValue.liquidMass = value.liquidMass;

                }
                // Cells whose copied values equal a new MapBlockData under its != operator are
                // skipped, which keeps empty cells out of the stamp.
                if (newValue != new MapBlockData())
                {
                    stamp.Add(Utils.ConvertToKeySigned(Utils.ConvertToCoordSigned(data.Key) - offset), newValue);
                }
            }
        }

        public override void PlaceItem(bool isBack)
        {
            // Only layers above zero are written, so zero layers in the stamp leave the target
            // cells untouched.
            Vector2i pos = Region.Instance.GetPlanetPosition();

            foreach (var data in stamp)
            {
                if (data.Value.block > 0)
                {
                    Region.Instance.map.SetFrontBlock(data.Value.block, pos + Utils.ConvertToCoordSigned(data.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
                if (data.Value.backBlock > 0)
                {
                    Region.Instance.map.SetBackBlock(data.Value.backBlock, pos + Utils.ConvertToCoordSigned(data.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
                if (data.Value.coverage > 0)
                {
                    Region.Instance.map.SetCoverage(data.Value.coverage, pos + Utils.ConvertToCoordSigned(data.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
                if (data.Value.ore > 0)
                {
                    Region.Instance.map.SetOre(data.Value.ore, pos + Utils.ConvertToCoordSigned(data.Key), fillOverlap.type == FillOverlap.Type.Overlap);
                }
                if (data.Value.liquid > 0)
                {
                    // Liquid is written together with its mass and, unlike the other layers,
                    // without the overlap flag.
                    Region.Instance.map.SetLiquid(data.Value.liquid, data.Value.liquidMass, pos + Utils.ConvertToCoordSigned(data.Key));
                }
            }
        }

        public override void UpdatePlaceMark()
        {
            // While a selection is in progress or left Control is held, the preview shows the
            // selection itself. Otherwise it shows the captured stamp.
            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftControl))
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            }
            else
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(stamp);
            }
        }

        public override bool ShouldShowPlaceMark => true;
        public override bool IsPlaceMarkAllowed => true;

        public override void SelectFill()
        {
            fillOverlap.SelectFill();
        }

        public override void SelectOverlap()
        {
            fillOverlap.SelectOverlap();
        }

        public override void ToogleFront()
        {
            layers.ToogleFront();
        }

        public override void ToogleBack()
        {
            layers.ToogleBack();
        }

        public override void ToogleItem()
        {
            layers.ToogleItem();
        }

        public override void ToogleCoverage()
        {
            layers.ToogleCoverage();
        }

        public override void ToogleOre()
        {
            layers.ToogleOre();
        }

        public override void ToogleLiquid()
        {
            layers.ToogleLiquid();
        }
    }
}
