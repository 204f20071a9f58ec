/*
 * Pair of IntPopup controls that hold a grid's x and y sizes. Every read and step goes straight to
 * the popups, so no value is cached here.
 */
using UnityEngine;

namespace MapEditor
{
    [System.Serializable]
    public class ToolGrid
    {
        [SerializeField]
        IntPopup xPopup;

        [SerializeField]
        public IntPopup yPopup;

        public int x => xPopup.GetValue();
        public int y => yPopup.GetValue();

        public void IncreaseX()
        {
            xPopup.IncreaseValue();
        }

        public void DecreaseX()
        {
            xPopup.DecreaseValue();
        }

        public void IncreaseY()
        {
            yPopup.IncreaseValue();
        }

        public void DecreaseY()
        {
            yPopup.DecreaseValue();
        }
    }
}
