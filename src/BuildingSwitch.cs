/*
 * Configures a world item's visuals once, in Start, according to whether its chunk cell reports a
 * building. When it does, it applies colorOnBuilding, activates activeOnBuilding, deactivates
 * inactiveOnBuilding, enables enabledOnBuilding and disables disabledOnBuilding. Otherwise every
 * one of these settings is reversed. Later changes to the cell are not picked up, since
 * UpdateObjects is private and called only from Start.
 */
using UnityEngine;

public class BuildingSwitch : MonoBehaviour
{
    public WorldItem worldItem;
    public Color colorOnBuilding = Color.white;
    public Color colorOnBackground = Color.white;
    public SpriteRenderer sprite;
    public GameObject[] activeOnBuilding;
    public GameObject[] inactiveOnBuilding;
    public MonoBehaviour[] enabledOnBuilding;
    public MonoBehaviour[] disabledOnBuilding;

    private void Start()
    {
        UpdateObjects();
    }

    private void UpdateObjects()
    {
        // Uses the world item's own chunk coordinates to look up the building flag.
        if (worldItem.chunk.GetBuilding(worldItem.x, worldItem.y))
        {
            // The sprite is optional; a null sprite leaves the tint step out.
            if (sprite)
            {
                sprite.color = colorOnBuilding;
            }
            for (int i = 0; i < activeOnBuilding.Length; i++)
            {
                activeOnBuilding[i].SetActive(true);
            }
            for (int i = 0; i < inactiveOnBuilding.Length; i++)
            {
                inactiveOnBuilding[i].SetActive(false);
            }
            for (int i = 0; i < enabledOnBuilding.Length; i++)
            {
                enabledOnBuilding[i].enabled = true;
            }
            for (int i = 0; i < disabledOnBuilding.Length; i++)
            {
                disabledOnBuilding[i].enabled = false;
            }
        }
        else
        {
            // Background branch: each list gets the opposite state from the building branch.
            if (sprite)
            {
                sprite.color = colorOnBackground;
            }
            for (int i = 0; i < activeOnBuilding.Length; i++)
            {
                activeOnBuilding[i].SetActive(false);
            }
            for (int i = 0; i < inactiveOnBuilding.Length; i++)
            {
                inactiveOnBuilding[i].SetActive(true);
            }
            for (int i = 0; i < enabledOnBuilding.Length; i++)
            {
                enabledOnBuilding[i].enabled = false;
            }
            for (int i = 0; i < disabledOnBuilding.Length; i++)
            {
                disabledOnBuilding[i].enabled = true;
            }
        }
    }
}
