/*
 * Map tool that clears cells on whichever layers the user has enabled. UpdatePlaceItem builds a
 * grid-sized block of offsets around the cursor in the shared toPlace dictionary, and
 * UpdatePlaceMark previews either that block or the current selection. PlaceItem and
 * PlaceSelection walk those keys. For each enabled layer they write 0 to front and back blocks,
 * coverage and ore, remove items, set liquid to None, and delete entities. The toggle and size
 * methods forward to LayerSelection and ToolGrid, which hold the state read here.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class EraserTool : MapTool
    {
        public ToolGrid grid;
        public LayerSelection layers;

        public override void Init(MapTools mapTools)
        {
            // The layer selection needs the MapTools reference before its toggles are used.
            base.Init(mapTools);
            this.layers.Init(mapTools);
        }

        /// <summary>
        /// isBack is not read, so both place actions erase the same way.
        /// </summary>
        public override void PlaceItem(bool isBack)
        {
            // The cursor cell is read once per call, and each toPlace key is an offset from it.
            Vector2i planetPosition = Region.Instance.GetPlanetPosition();
            foreach (KeyValuePair<int, MapBlockData> pair in MapEditorManager.Instance.toPlace)
            {
                if (layers.front)
                {
                    // Erases the front block by writing block id 0.
                    Region.Instance.map.SetFrontBlock(0, planetPosition + Utils.ConvertToCoordSigned(pair.Key), true, false, false);
                }
                if (layers.back)
                {
                    Region.Instance.map.SetBackBlock(0, planetPosition + Utils.ConvertToCoordSigned(pair.Key), true, false, false);
                }
                if (layers.item)
                {
                    Region.Instance.map.RemoveItem(planetPosition + Utils.ConvertToCoordSigned(pair.Key), true, false);
                }
                if (layers.coverage)
                {
                    Region.Instance.map.SetCoverage(0, planetPosition + Utils.ConvertToCoordSigned(pair.Key), true);
                }
                if (layers.ore)
                {
                    Region.Instance.map.SetOre(0, planetPosition + Utils.ConvertToCoordSigned(pair.Key), true);
                }
                if (layers.liquid)
                {
                    // Sets the liquid to None with mass 0.
                    Region.Instance.map.SetLiquid(LiquidID.None, 0, planetPosition + Utils.ConvertToCoordSigned(pair.Key));
                }
                if (layers.entity)
                {
                    // Gathers the bounds of entities found at this cell. Each entity is then
                    // removed from the saved map, the manager's list and its chunk's list before
                    // its GameObject is destroyed.
                    List<CharacterBounds> bounds = MapEditorManager.Instance.GetEntityBounds(planetPosition + Utils.ConvertToCoordSigned(pair.Key));
                    for (int i = 0; i < bounds.Count; i++)
                    {
                        // The saved record is removed at the entity's own stored position, which
                        // can differ from the cell being erased.
                        Region.Instance.map.RemoveEntity(bounds[i].GetComponent<EntityManager.EntitySerializer>().planetPosition);
                        MapEditorManager.Instance.entities.Remove(bounds[i]);
                        bounds[i].Entity.chunk.entities.Remove(bounds[i].GetComponent<EntityManager.EntitySerializer>());
                        Destroy(bounds[i].gameObject);
                    }
                    // Also removes any saved entity record keyed at this exact cell, even when no
                    // bounds were found there.
                    Region.Instance.map.RemoveEntity(planetPosition + Utils.ConvertToCoordSigned(pair.Key));
                }
            }
        }

        public override void PlaceSelection(bool isBack)
        {
            // Selection keys are offsets from the map origin rather than from the cursor.
            Vector2i origin = Region.Instance.map.origin;
            foreach (KeyValuePair<int, MapBlockData> pair in MapEditorManager.Instance.selection)
            {
                if (layers.front)
                {
                    Region.Instance.map.SetFrontBlock(0, origin + Utils.ConvertToCoordSigned(pair.Key), true, false, false);
                }
                if (layers.back)
                {
                    Region.Instance.map.SetBackBlock(0, origin + Utils.ConvertToCoordSigned(pair.Key), true, false, false);
                }
                if (layers.item)
                {
                    Region.Instance.map.RemoveItem(origin + Utils.ConvertToCoordSigned(pair.Key), true, false);
                }
                if (layers.coverage)
                {
                    Region.Instance.map.SetCoverage(0, origin + Utils.ConvertToCoordSigned(pair.Key), true);
                }
                if (layers.ore)
                {
                    Region.Instance.map.SetOre(0, origin + Utils.ConvertToCoordSigned(pair.Key), true);
                }
                if (layers.liquid)
                {
                    Region.Instance.map.SetLiquid(LiquidID.None, 0, origin + Utils.ConvertToCoordSigned(pair.Key));
                }
                if (layers.entity)
                {
                    // Same entity removal as in PlaceItem, applied at the selection cell.
                    List<CharacterBounds> bounds = MapEditorManager.Instance.GetEntityBounds(origin + Utils.ConvertToCoordSigned(pair.Key));
                    for (int i = 0; i < bounds.Count; i++)
                    {
                        Region.Instance.map.RemoveEntity(bounds[i].GetComponent<EntityManager.EntitySerializer>().planetPosition);
                        MapEditorManager.Instance.entities.Remove(bounds[i]);
                        bounds[i].Entity.chunk.entities.Remove(bounds[i].GetComponent<EntityManager.EntitySerializer>());
                        Destroy(bounds[i].gameObject);
                    }
                    Region.Instance.map.RemoveEntity(origin + Utils.ConvertToCoordSigned(pair.Key));
                }
            }
        }

        /// <summary>
        /// Rebuilds the brush from the current grid size each time it is called.
        /// </summary>
        public override void UpdatePlaceItem()
        {
            MapEditorManager.Instance.toPlace.Clear();

            int areaX = this.grid.x;
            // Example: a width of 3 gives minX = -1 and maxX = 2, so offsets run -1..1. A width of
            // 4 gives minX = -2 and maxX = 2, so offsets run -2..1, and even sizes reach one cell
            // further to the negative side. A size of 0 leaves toPlace empty.
            int minX = -(areaX / 2);
            int maxX = minX + areaX;
            int areaY = this.grid.y;
            int minY = -(areaY / 2);
            int maxY = minY + areaY;

            // The value is shared by all keys. The erase methods read only the keys.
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
            // Holding LeftControl or dragging a selection switches the preview to the selection.
            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftControl))
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            }
            else
            {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
            }
        }

        public override bool ShouldShowPlaceMark { get { return true; } }

        /// <summary>
        /// The Toogle methods only flip flags in LayerSelection, which PlaceItem and PlaceSelection
        /// read on the next erase.
        /// </summary>
        public override void ToogleFront()
        {
            this.layers.ToogleFront();
        }

        public override void ToogleBack()
        {
            this.layers.ToogleBack();
        }

        public override void ToogleItem()
        {
            this.layers.ToogleItem();
        }

        public override void ToogleCoverage()
        {
            this.layers.ToogleCoverage();
        }

        public override void ToogleOre()
        {
            this.layers.ToogleOre();
        }

        public override void ToogleLiquid()
        {
            this.layers.ToogleLiquid();
        }

        public override void ToogleEntity()
        {
            this.layers.ToogleEntity();
        }

        /// <summary>
        /// The size methods change the ToolGrid, whose x and y UpdatePlaceItem reads on its next
        /// rebuild.
        /// </summary>
        public override void IncreaseX()
        {
            this.grid.IncreaseX();
        }

        public override void DecreaseX()
        {
            this.grid.DecreaseX();
        }

        public override void IncreaseY()
        {
            this.grid.IncreaseY();
        }

        public override void DecreaseY()
        {
            this.grid.DecreaseY();
        }

    }
}
