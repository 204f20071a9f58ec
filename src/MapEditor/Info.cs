/*
 * Status line rebuilt every frame. It shows the map coordinates of the cell under the cursor, the
 * camera zoom next to its default, and the liquid in that cell. One StringBuilder is reused across
 * frames. While the pointer is over a canvas nothing is appended, so the label is blank.
 */
using System.Text;
using TMPro;
using UnityEngine;

namespace MapEditor
{
    public class Info : MonoBehaviour
    {
        public OrthographicZoom zoom;

        public TMPro.TextMeshProUGUI text;
        private StringBuilder sb;

        private void Start()
        {
            // The builder is created in Start, before the first Update.
            sb = new StringBuilder();
        }

        private void Update()
        {
            // Setting Length to 0 empties the builder but keeps its buffer for the next frame.
            sb.Length = 0;

            if (!PointerOverCanvas.over)
            {
                Vector2i planetPosition = Region.Instance.GetPlanetPosition();
                Vector2i mapCoord = Region.Instance.map.GetMapCoordinates(planetPosition);
                MapBlockData mapBlockData = Region.Instance.map.GetMapBlockData(planetPosition);

                sb.Append("Map  ");
                sb.Append("(").Append(mapCoord.x).Append(", ").Append(mapCoord.y).Append(")");
                sb.Append("  Zoom: ");
                // Shows the current zoom rounded to a whole number, with the default in
                // parentheses.
                sb.Append(Mathf.RoundToInt(zoom.CurrentSize));
                sb.Append(" (").Append(zoom.defaultZoom).Append(")");
                sb.Append("  Liquid: ");
                // With no liquid only the None name is shown. Otherwise the mass comes first, then
                // the liquid's name.
                if (mapBlockData.liquid == LiquidID.None)
                {
                    sb.Append(mapBlockData.liquid);
                }
                else
                {
                    sb.Append(mapBlockData.liquidMass);
                    sb.Append(" ");
                    sb.Append(mapBlockData.liquid);
                }
            }

            this.text.text = this.sb.ToString();
        }
    }
}
