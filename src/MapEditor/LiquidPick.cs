/*
 * Shows one liquid in a picker, with SetLiquid filling the icon and tooltip from LiquidData (the
 * id overload looks it up in LiquidDatabase) and PickLiquid passing it to MapEditorManager as the
 * selected liquid.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
    public class LiquidPick : MonoBehaviour {
        public TooltipCaller tooltip;
        public Image icon;
        private LiquidData liquid;
        public LiquidData Liquid => liquid;

        public void PickLiquid() {
            MapEditorManager.Instance.SetSelectedLiquid(Liquid);
        }

        public void SetLiquid(LiquidID id) {
            SetLiquid(LiquidDatabase.Instance.liquids[id]);
        }

        public void SetLiquid(LiquidData liquid) {
            this.liquid = liquid;
            this.icon.sprite = liquid.icon;
            this.tooltip.langCode = liquid.name;
        }
    }
}
