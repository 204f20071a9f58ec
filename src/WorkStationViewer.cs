/*
 * Fills one NPC window row from a work position, showing the item's icon, localized name and WP
 * value, and lets the row remove that position from the NPC.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class WorkStationViewer : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI wp;

    [HideInInspector]
    public NPCWindow npcWindow;

    private WorkPosition workPosition;
    private EntityManager.NPCData npcData;

    public void SetItem(WorkPosition workPosition, EntityManager.NPCData npcData)
    {
        Item item = ItemDatabase.Instance.GetItem((int)workPosition.id);

        icon.sprite = item.inventoryIcon;
        itemName.text = LanguageManager.Instance.GetString("item." + item.itemName + ".name");
        wp.text = "WP " + workPosition.wp;

        this.workPosition = workPosition;
        this.npcData = npcData;
    }

    /// <summary>
    /// Does nothing until SetItem has given NPC data. Otherwise it removes the position, hands this
    /// row back to the window's WorkStationPool, then has the window recompute WP.
    /// </summary>
    public void Remove()
    {
        if (npcData != null)
        {
            npcData.RemoveWorkPosition(workPosition);
            npcWindow.WorkStationPool = this;
            npcWindow.UpdateWP();
        }
    }
}
