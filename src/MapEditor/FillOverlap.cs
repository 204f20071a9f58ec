/*
 * Serializable two-way switch between Fill and Overlap modes, bound to two buttons. Init stores
 * the MapTools that supplies the colours and repaints the buttons for the stored type. Each Select
 * method sets the type, paints its own button in the selected colours and paints the other button
 * in the unselected ones. Init must run before either Select method, since both read mapTools.
 */
using System;
using UnityEngine.UI;

namespace MapEditor
{
    [Serializable]
    public class FillOverlap
    {
        public enum Type
        {
            Fill,
            Overlap,
        }

        public Type type;
        public Button fillButton;
        public Button overlapButton;

        private MapTools mapTools;

        public void Init(MapTools tools)
        {
            mapTools = tools;

            // The serialized type decides the first appearance, so the buttons match the mode
            // loaded with the object.
            if (this.type == FillOverlap.Type.Fill)
            {
                SelectFill();
            }
            else
            {
                SelectOverlap();
            }
        }

        public void SelectFill()
        {
            this.type = FillOverlap.Type.Fill;

            //fill buttons
            ColorBlock colors = fillButton.colors;
            // ColorBlock is a struct, so the edited copy has to be assigned back to the button for
            // the change to apply.
            colors.normalColor = mapTools.selected;
            colors.highlightedColor = mapTools.selectedHighlight;
            fillButton.colors = colors;

            // The same variable is reused for the overlap button's own colour block.
            colors = overlapButton.colors;
            colors.normalColor = mapTools.unselected;
            colors.highlightedColor = mapTools.unselectedHightlight;
            overlapButton.colors = colors;
        }
        public void SelectOverlap()
        {
            this.type = FillOverlap.Type.Overlap;

            //fill buttons
            ColorBlock colors = fillButton.colors;
            // This mirrors SelectFill, with the selected and unselected colours swapped between
            // the two buttons.
            colors.normalColor = mapTools.unselected;
            colors.highlightedColor = mapTools.unselectedHightlight;
            fillButton.colors = colors;

            colors = overlapButton.colors;
            colors.normalColor = mapTools.selected;
            colors.highlightedColor = mapTools.selectedHighlight;
            overlapButton.colors = colors;
        }
    }
}
