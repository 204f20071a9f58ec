/*
 * Implements the item brush of the map editor, which writes blocks, coverage, ore, decorations,
 * liquid and entities into the region's map. UpdatePlaceItem rebuilds MapEditorManager's toPlace
 * dictionary as a grid-sized brush of signed offsets, and PlaceItem writes those offsets relative
 * to the region's planet position. PlaceSelection instead fills every key of MapEditorManager's
 * selection, relative to the map origin, with the currently selected item. UpdatePlaceMark and
 * IsPlaceMarkAllowed drive the preview marker and decide whether placing is permitted. The
 * bothLayers, autoBlocked and fill/overlap settings, switched by the button handlers, change how
 * block writes are done.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
    public class ItemTool : MapTool {
        // Defines the size of the selected brush
        public ToolGrid grid;

        /// <summary>
        /// Its type decides the overlap flag passed to the block, coverage and ore writes: the flag
        /// is true only when the type is Overlap.
        /// </summary>
        public FillOverlap fillOverlap;

        /// <summary>
        /// When true, block writes go to both the back and the front layer, whatever isBack says.
        /// </summary>
        public bool bothLayers;
		/// <summary>
		/// When true, every block written by PlaceItem or PlaceSelection also marks its cell as
		/// blocked.
		/// </summary>
		public bool autoBlocked;

        public Button bothLayersButton;
		public Button autoBlockedButton;

        public override void Init(MapTools mapTools) {
            base.Init(mapTools);

            fillOverlap.Init(mapTools);

            // ColorBlock is a struct, so it is copied out, edited and assigned back; editing
            // bothLayersButton.colors in place would not reach the button. Only the bothLayers
            // button is painted here, while the autoBlocked button gets its colors when it is
            // toggled.
            ColorBlock cb = bothLayersButton.colors;
            cb.normalColor = bothLayers ? mapTools.selected : mapTools.unselected;
            cb.highlightedColor = bothLayers ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
            bothLayersButton.colors = cb;
        }

        public override void Select() {
            base.Select();

            MapEditorTab.Instance.SelectItems(true);
        }

        #region Place item

        /// <summary>
        /// Each brush key from toPlace is turned into a signed offset and added to the planet
        /// position; isBack picks the layer for block writes.
        /// </summary>
        public override void PlaceItem(bool isBack) {
            Vector2i offset = Region.Instance.GetPlanetPosition();

            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block) {
                foreach (var toPlaceBlock in MapEditorManager.Instance.toPlace) {
                    Vector2i pos = offset + Utils.ConvertToCoordSigned(toPlaceBlock.Key);

                    // The back layer is written when bothLayers or isBack is set, the front layer
                    // when bothLayers is set or isBack is not. With bothLayers false and isBack
                    // false only the front is written; with bothLayers true a cell gets both.
                    if (bothLayers | isBack) {
                        Region.Instance.map.SetBackBlock(toPlaceBlock.Value.block, pos, fillOverlap.type == FillOverlap.Type.Overlap, false, false);
                    }

                    if (bothLayers || !isBack) {
                        Region.Instance.map.SetFrontBlock(toPlaceBlock.Value.block, pos, fillOverlap.type == FillOverlap.Type.Overlap, false, false);
                    }

					if (autoBlocked) {
						Region.Instance.map.SetBlocked(true, pos);
					}
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage) {
                foreach (var toPlaceBlock in MapEditorManager.Instance.toPlace) {
                    Region.Instance.map.SetCoverage(toPlaceBlock.Value.coverage, offset + Utils.ConvertToCoordSigned(toPlaceBlock.Key),
                        fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore) {
                foreach (var toPlaceBlock in MapEditorManager.Instance.toPlace) {
                    Region.Instance.map.SetOre(toPlaceBlock.Value.ore, offset + Utils.ConvertToCoordSigned(toPlaceBlock.Key), 
                        fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Decoration) {
                // GetMouseButtonDown is true only on the frame the left button is pressed, so a
                // decoration is placed once per click. It is also placed only when the placemark
                // allows it, and it takes the placemark's side.
                if (Input.GetMouseButtonDown(0) && MapEditorManager.Instance.placemark.Allowed) {
                    Region.Instance.map.SetItem((ushort)MapEditorManager.Instance.SelectedItem.id, offset, MapEditorManager.Instance.placemark.Side);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid) {
                // Writes the selected liquid at the cursor cell with amount 100 on each call.
                Region.Instance.map.SetLiquid(MapEditorManager.Instance.SelectedLiquid.id, 100, offset);
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Entity) {
				Region.Instance.map.SetEntity(MapEditorManager.Instance.SelectedEntity, offset, false);
			}
        }

        /// <summary>
        /// Uses the map origin instead of the planet position, and the selected item's id instead
        /// of the brush data, so every selected cell receives the same item. Only the Block,
        /// Coverage, Ore and Liquid types write anything here.
        /// </summary>
        public override void PlaceSelection(bool isBack) {
            Vector2i origin = Region.Instance.map.origin;

            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block) {
                foreach (var toPlaceBlock in MapEditorManager.Instance.selection) {
                    Vector2i pos = origin + Utils.ConvertToCoordSigned(toPlaceBlock.Key);

                    if (bothLayers | isBack) {
                        Region.Instance.map.SetBackBlock((ushort)MapEditorManager.Instance.SelectedItem.id, pos, fillOverlap.type == FillOverlap.Type.Overlap, 
                            false, false);
                    }

                    if (bothLayers || !isBack) {
                        Region.Instance.map.SetFrontBlock((ushort)MapEditorManager.Instance.SelectedItem.id, pos, fillOverlap.type == FillOverlap.Type.Overlap, 
                            false, false);
                    }

					if(autoBlocked) {
						Region.Instance.map.SetBlocked(true, pos);
					}
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage) {
                foreach (var toPlaceBlock in MapEditorManager.Instance.selection) {
                    Region.Instance.map.SetCoverage((ushort)MapEditorManager.Instance.SelectedItem.id, origin + Utils.ConvertToCoordSigned(toPlaceBlock.Key),
                        fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore) {
                foreach (var toPlaceBlock in MapEditorManager.Instance.selection) {
                    Region.Instance.map.SetOre((ushort)MapEditorManager.Instance.SelectedItem.id, origin + Utils.ConvertToCoordSigned(toPlaceBlock.Key),
                        fillOverlap.type == FillOverlap.Type.Overlap);
                }
            }
            else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid) {
                // Depth-scaled liquid fill: highestHeight is the larger of the selection origin's
                // y and the map coordinate y, shifted by origin.y. Each cell gets 90 plus 10 per
                // row below that height; for example, with highestHeight 12 a cell at y 12 gets 90
                // and a cell at y 10 gets 110.
                int heightDif = Region.Instance.map.GetMapCoordinates().y;
                int highestHeight = MapEditorManager.Instance.SelectionOrigin.y > heightDif ? MapEditorManager.Instance.SelectionOrigin.y : heightDif;
                highestHeight += origin.y;

                foreach (var toPlaceBlock in MapEditorManager.Instance.selection) {
                    Vector2i pos = origin + Utils.ConvertToCoordSigned(toPlaceBlock.Key);
                    Region.Instance.map.SetLiquid(MapEditorManager.Instance.SelectedLiquid.id, (ushort) (90 + ((highestHeight - pos.y) * 10)), pos);
                }
            }
        }

        /// <summary>
        /// Rebuilds the brush only for the Block, Coverage and Ore types; for any other type
        /// toPlace is left as it was.
        /// </summary>
        public override void UpdatePlaceItem() {
            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block ||
                MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage ||
                MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore) {
                MapEditorManager.Instance.toPlace.Clear();

                // Centers the brush on the cursor: grid.x 3 gives xMin -1 and xMax 2, so i runs
                // from -1 to 1. An even size such as 4 gives -2 to 1, so the extra column falls on
                // the negative side. Rows work the same way with grid.y.
                int xMax = grid.x;
                int xMin = -(xMax / 2);
                xMax = xMin + xMax;
                int yMax = grid.y;
                int yMin = -(yMax / 2);
                yMax = yMin + yMax;

                // The same value is stored under every key, and only the field for the selected
                // type is filled; the other fields keep their defaults.
                MapBlockData mapBlock = new MapBlockData();
                switch (MapEditorManager.Instance.SelectedType) {
                    case MapEditorManager.TypeSelected.Block:
                        mapBlock.block = (ushort) MapEditorManager.Instance.SelectedItem.id;
                        break;
                    case MapEditorManager.TypeSelected.Coverage:
                        mapBlock.coverage = (ushort) MapEditorManager.Instance.SelectedItem.id;
                        break;
                    case MapEditorManager.TypeSelected.Ore:
                        mapBlock.ore = (ushort) MapEditorManager.Instance.SelectedItem.id;
                        break;
                }

                for (int i = xMin; i < xMax; i++) {
                    for (int j = yMin; j < yMax; j++) {
                        MapEditorManager.Instance.toPlace.Add(Utils.ConvertToKeySigned(i, j), mapBlock);
                    }
                }
            }
        }

        #endregion

        #region PlaceMark

        /// <summary>
        /// Does nothing while no type is selected. While selecting, or while LeftControl is held,
        /// the marker shows the selection; otherwise it shows the brush or the sprite or entity for
        /// the selected type.
        /// </summary>
        public override void UpdatePlaceMark() {
            if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.None) {
                return;
            }

            // Set the selected sprites
            if (MapEditorManager.Instance.Selecting || Input.GetKey(KeyCode.LeftControl)) {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.selection);
            } else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block
                        || MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage
                        || MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore) {
                MapEditorManager.Instance.placemark.SetBlockDictionary(MapEditorManager.Instance.toPlace);
            } else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Decoration) {
                // The item is cast to Misc for the decoration's marker sprite and offset.
                MapEditorManager.Instance.placemark.SetSprite(
                    (MapEditorManager.Instance.SelectedItem as Misc).placeMark,
                    (MapEditorManager.Instance.SelectedItem as Misc).placeMarkPosition, SideDirection.Left, false);
            } else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Liquid) {
                MapEditorManager.Instance.placemark.SetSprite(MapEditorManager.Instance.SelectedLiquid.icon, Vector2.zero, SideDirection.Left, false);
            } else if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Entity) {
                MapEditorManager.Instance.placemark.SetEntity(MapEditorManager.Instance.SelectedEntity);
			}
        }

        public override bool ShouldShowPlaceMark => MapEditorManager.Instance.SelectedType != MapEditorManager.TypeSelected.None;

        /// <summary>
        /// Always true while selecting, and false when the cursor chunk is null. A block passes
        /// unless it uses the BlockTip render type and fails CheckTipBlock. Coverage and ore pass
        /// on any loaded chunk. A decoration needs its marked-blocks check, and either a
        /// needed-blocks result other than -1 or LeftShift held to skip that check. Liquid and
        /// entity fall through to false.
        /// </summary>
        public override bool IsPlaceMarkAllowed {
            get {
                if(MapEditorManager.Instance.Selecting) {
                    return true;
                }

                bool validBlock = false;
                ChunkBlock chunkBlock = Region.Instance.GetChunkBlock();

                if(chunkBlock.chunk == null) {
                    return false;
                }

                if (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Block) {
                    Block block = MapEditorManager.Instance.SelectedItem as Block;
                    if(block.renderType != Block.RenderType.BlockTip || Region.Instance.CheckTipBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, block.tipID, block.tipID2, false)) {
                        validBlock = true;
                    }
                }

                // misc is null for items that are not Misc; it is only dereferenced in the
                // Decoration clause, which short-circuiting reaches only for that type.
                Misc misc = MapEditorManager.Instance.SelectedItem as Misc;
                if (validBlock ||
                    MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Coverage ||
                    MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Ore ||
                    (MapEditorManager.Instance.SelectedType == MapEditorManager.TypeSelected.Decoration &&
                        chunkBlock.chunk.CheckMarkedBlocks(misc.markedBlocks, chunkBlock.x, chunkBlock.y, misc.flipMarkedBlock && !(MapEditorManager.Instance.placemark.Side == misc.defaultSide), null)
                        && (chunkBlock.chunk.CheckNeededBlocks(misc.neededBlocks, chunkBlock.x, chunkBlock.y, misc.flipMarkedBlock && !(MapEditorManager.Instance.placemark.Side == misc.defaultSide)) != -1
                            || Input.GetKey(KeyCode.LeftShift))
                    )) {
                    return true;
                }

                return false;
            }
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Fill and overlap just switch the fillOverlap mode that the Set calls read.
        /// </summary>
        public override void SelectFill() => fillOverlap.SelectFill();

        public override void SelectOverlap() => fillOverlap.SelectOverlap();

        // Handle the brush sizes
        public override void IncreaseX() => grid.IncreaseX();

        public override void DecreaseX() => grid.DecreaseX();

        public override void IncreaseY() => grid.IncreaseY();

        public override void DecreaseY() => grid.DecreaseY();

        // Handle both layers checkbox
        public override void ToogleBothLayers() {
            // Flips the flag, then repaints the button with the selected or unselected colors
            // through the same struct copy as in Init.
            bothLayers = !bothLayers;

            ColorBlock cb = bothLayersButton.colors;
            cb.normalColor = bothLayers ? mapTools.selected : mapTools.unselected;
            cb.highlightedColor = bothLayers ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
            bothLayersButton.colors = cb;
        }

        // Handle automatic blocked checkbox
        public override void ToogleAutoBlocked() {
			// Flips the flag and repaints its button in the same way; the new value applies to
			// block writes in PlaceItem and PlaceSelection.
			autoBlocked = !autoBlocked;

			ColorBlock cb = autoBlockedButton.colors;
			cb.normalColor = autoBlocked ? mapTools.selected : mapTools.unselected;
			cb.highlightedColor = autoBlocked ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
			autoBlockedButton.colors = cb;
		}
        #endregion
    }
}
