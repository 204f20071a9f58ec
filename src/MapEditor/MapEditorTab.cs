/*
 * Switches between three side panels and their tab buttons. Only one panel is open at a time, and
 * a button's normal color shows whether its panel is open. Each Select method greys the two other
 * buttons, hides their panels and toggles its own: a second click on an open tab closes it, unless
 * forceSelect is set, which keeps it open. Awake stores the component in the static instance, and
 * Start then opens the items panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
public class MapEditorTab : MonoBehaviour{

    public Button items, inspector, events;
    public Transform itemsPanel, inspectorPanel, eventsPanel;
    public Color selectedColor, unselectedColor;

    /// <summary>
    /// Set in Awake, so it holds whichever instance woke last; it stays null until one has.
    /// </summary>
    private static MapEditorTab instance;
    public static MapEditorTab Instance{
        get { return instance;}
    }

    private void Awake() {
        instance = this;
    }

    private void Start() {
        SelectItems();
    }

    /// <summary>
    /// The color is chosen before the panel is toggled, so both read the same old state. Open with
    /// forceSelect false gives the unselected color and SetActive(false); closed, or forced, gives
    /// the selected color and SetActive(true). activeInHierarchy is false while a parent is hidden,
    /// so the tab then opens instead of closing.
    /// </summary>
    public void SelectItems(bool forceSelect = false){
        ColorBlock itemsBlock = items.colors;
        itemsBlock.normalColor = (itemsPanel.gameObject.activeInHierarchy && !forceSelect)? unselectedColor : selectedColor;
        items.colors = itemsBlock;

        ColorBlock inspectorBlock = inspector.colors;
        inspectorBlock.normalColor = unselectedColor;
        inspector.colors = inspectorBlock;

        ColorBlock eventsBlock = events.colors;
        eventsBlock.normalColor = unselectedColor;
        events.colors = eventsBlock;

        // The non-short-circuit | with forceSelect keeps an already open panel active on a forced
        // call.
        itemsPanel.gameObject.SetActive(!itemsPanel.gameObject.activeInHierarchy | forceSelect);
        inspectorPanel.gameObject.SetActive(false);
        eventsPanel.gameObject.SetActive(false);
    }

    public void SelectInspector(bool forceSelect = false){
        ColorBlock itemsBlock = items.colors;
        itemsBlock.normalColor = unselectedColor;
        items.colors = itemsBlock;

        ColorBlock inspectorBlock = inspector.colors;
        inspectorBlock.normalColor = (inspectorPanel.gameObject.activeInHierarchy && !forceSelect)? unselectedColor : selectedColor;
        inspector.colors = inspectorBlock;

        ColorBlock eventsBlock = events.colors;
        eventsBlock.normalColor = unselectedColor;
        events.colors = eventsBlock;

        itemsPanel.gameObject.SetActive(false);
        inspectorPanel.gameObject.SetActive(!inspectorPanel.gameObject.activeInHierarchy | forceSelect);
        eventsPanel.gameObject.SetActive(false);
    }

    public void SelectEvents(bool forceSelect = false){
        ColorBlock itemsBlock = items.colors;
        itemsBlock.normalColor = unselectedColor;
        items.colors = itemsBlock;

        ColorBlock inspectorBlock = inspector.colors;
        inspectorBlock.normalColor = unselectedColor;
        inspector.colors = inspectorBlock;

        ColorBlock eventsBlock = events.colors;
        eventsBlock.normalColor = (eventsPanel.gameObject.activeInHierarchy && !forceSelect)? unselectedColor : selectedColor;
        events.colors = eventsBlock;

        itemsPanel.gameObject.SetActive(false);
        inspectorPanel.gameObject.SetActive(false);
        eventsPanel.gameObject.SetActive(!eventsPanel.gameObject.activeInHierarchy | forceSelect);
    }
}

}
