/*
 * Holds seven on/off layer flags together with their UI buttons. Each Toogle method flips one flag
 * and calls the matching Check method, which recolors that button with mapTools' selected or
 * unselected colors. Init has to be called first, because the Check methods read the mapTools
 * reference that only Init stores. A Check method does nothing when its button is not assigned.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
    /// <summary>
    /// Serializable lets Unity store and edit these fields inside the component that holds this
    /// object.
    /// </summary>
    [Serializable]
    public class LayerSelection {
        public bool front, back, item;
        public bool coverage, ore, liquid, entity;

        public Button frontButton, backButton, itemButton;
        public Button coverageButton, oreButton, liquidButton, entityButton;

        /// <summary>
        /// Set only by Init; before that, a Check on an assigned button would dereference null.
        /// </summary>
        private MapTools mapTools;

        /// <summary>
        /// Paints all seven buttons to match the flags' initial values.
        /// </summary>
        public void Init(MapTools mapTools) {
            this.mapTools = mapTools;

            CheckFront();
            CheckBack();
            CheckItem();

            CheckCoverage();
            CheckOre();
            CheckLiquid();
            CheckEntity();
        }

        public void ToogleFront() {
            this.front = !this.front;
            CheckFront();
        }

        public void ToogleBack() {
            this.back = !this.back;
            CheckBack();
        }

        public void ToogleItem() {
            this.item = !this.item;
            CheckItem();
        }

        public void ToogleCoverage() {
            this.coverage = !this.coverage;
            CheckCoverage();
        }

        public void ToogleOre() {
            this.ore = !this.ore;
            CheckOre();
        }

        public void ToogleLiquid() {
            this.liquid = !this.liquid;
            CheckLiquid();
        }

        public void ToogleEntity() {
            this.entity = !this.entity;
            CheckEntity();
        }

        /// <summary>
        /// Unity's implicit bool on an object is false for null or destroyed objects, so an
        /// unassigned button is skipped.
        /// </summary>
        public void CheckFront() {
            if (frontButton) {
                // ColorBlock is a struct: copy, edit, then assign back so the button sees the
                // change.
                ColorBlock cb = this.frontButton.colors;
                cb.normalColor = front ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = front ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                frontButton.colors = cb;
            }
        }

        /// <summary>
        /// Uses the same pattern for the back layer, as do the five Check methods that follow.
        /// </summary>
        public void CheckBack() {
            if (backButton) {
                ColorBlock cb = this.backButton.colors;
                cb.normalColor = back ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = back ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                backButton.colors = cb;
            }
        }

        public void CheckItem() {
            if (itemButton) {
                ColorBlock cb = this.itemButton.colors;
                cb.normalColor = item ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = item ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                itemButton.colors = cb;
            }
        }

        public void CheckCoverage() {
            if (coverageButton) {
                ColorBlock cb = this.coverageButton.colors;
                cb.normalColor = coverage ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = coverage ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                coverageButton.colors = cb;
            }
        }

        public void CheckOre() {
            if (oreButton) {
                ColorBlock cb = this.oreButton.colors;
                cb.normalColor = ore ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = ore ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                oreButton.colors = cb;
            }
        }

        /// <summary>
        /// Uses the same color swap for the liquid flag; only the button's normal and highlighted
        /// colors change.
        /// </summary>
        public void CheckLiquid() {
            if (liquidButton) {
                ColorBlock cb = this.liquidButton.colors;
                cb.normalColor = liquid ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = liquid ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                liquidButton.colors = cb;
            }
        }

        public void CheckEntity() {
            if (entityButton) {
                ColorBlock cb = this.entityButton.colors;
                cb.normalColor = entity ? mapTools.selected : mapTools.unselected;
                cb.highlightedColor = entity ? mapTools.selectedHighlight : mapTools.unselectedHightlight;
                entityButton.colors = cb;
            }
        }
    }
}
