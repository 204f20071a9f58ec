/*
 * Runs the in-game menu UI through one scene-wide instance. All tab changes go through the
 * CurrentTab setter, the only place currentTab is written. It closes the outgoing tab's windows,
 * opens the incoming ones, shows or hides the menu bar and background, and pauses time for the
 * quit, options and controls windows. TabState records which container window sits beside the
 * inventory and moves the inventory panel to make room for it. Update turns cInput keys into tab
 * toggles and hotbar choices, and the chosen hotbar slot sets the items on the player's Hands
 * component. Dragging of an ItemStack is tracked here, and the inventory's add and remove events
 * are raised again through this class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Side window shown together with the inventory tab; Normal means the inventory is shown
    /// alone.
    /// </summary>
    public enum State
    {
        Normal,
        Chest,
        Heater,
        Cooker,
        Stockpile,
        NPC,
        Dryer
    }
    private State tabState;
    /// <summary>
    /// The setter stores the state first, then changes only the y of inventoryTransform's anchored
    /// position, keeping x, so the inventory panel sits below whatever side window the state stands
    /// for.
    /// </summary>
    public State TabState
    {
        get { return tabState; }
        set
        {
            tabState = value;
            switch (tabState)
            {
                case State.Normal:
                    Vector2 p0 = inventoryTransform.anchoredPosition;
                    p0.y = -410;
                    inventoryTransform.anchoredPosition = p0;
                    break;
                case State.Chest:
                    Vector2 p1 = inventoryTransform.anchoredPosition;
                    // The chest window grows in rows of 12 slots, so the inventory drops one step
                    // per row; for example, 20 slots falls in the 13 to 24 band and gives y =
                    // -580. A count above 60 matches no branch and keeps the y the panel already
                    // had.
                    if (chest.slots.Count <= 12)
                        p1.y = -515;
                    else if (chest.slots.Count <= 24)
                        p1.y = -580;
                    else if (chest.slots.Count <= 36)
                        p1.y = -645;
                    else if (chest.slots.Count <= 48)
                        p1.y = -712;
                    else if (chest.slots.Count <= 60)
                        p1.y = -778;
                    inventoryTransform.anchoredPosition = p1;
                    break;
                case State.Stockpile:
                    Vector2 p5 = inventoryTransform.anchoredPosition;
                    // Same row bands as the chest case, read from the stockpile window's slot
                    // count.
                    if (stockpile.slots.Count <= 12)
                        p5.y = -515;
                    else if (stockpile.slots.Count <= 24)
                        p5.y = -580;
                    else if (stockpile.slots.Count <= 36)
                        p5.y = -645;
                    else if (stockpile.slots.Count <= 48)
                        p5.y = -712;
                    else if (stockpile.slots.Count <= 60)
                        p5.y = -778;
                    inventoryTransform.anchoredPosition = p5;
                    break;
                case State.Cooker:
                    Vector2 p2 = inventoryTransform.anchoredPosition;
                    p2.y = -670;
                    inventoryTransform.anchoredPosition = p2;
                    break;
                case State.Dryer:
                    Vector2 p6 = inventoryTransform.anchoredPosition;
                    p6.y = -570;
                    inventoryTransform.anchoredPosition = p6;
                    break;
                case State.Heater:
                    Vector2 p3 = inventoryTransform.anchoredPosition;
                    p3.y = -585;
                    inventoryTransform.anchoredPosition = p3;
                    break;
                case State.NPC:
                    Vector2 p4 = inventoryTransform.anchoredPosition;
                    p4.y = -725;
                    inventoryTransform.anchoredPosition = p4;
                    break;
            }
        }
    }
    /// <summary>
    /// None means no menu is open and the game is in its playing state.
    /// </summary>
    public enum Tab
    {
        None,
        Inventory,
        Character,
        Craft,
        Quest,
        Technologies,
        DNA,
        Quit,
        Options,
        Controls
    }
    private Tab currentTab;
    public Tab CurrentTab
    {
        get { return currentTab; }
        set
        {
            // Assigning the tab that is already current does nothing, so closing on a repeated
            // press is done by the Open* helpers, which assign None instead.
            if (currentTab == value) return;

            // Only the main tabs open the menu bar and UI background; Quit, Options and Controls
            // show their window without them. The click sound plays here for every state except
            // Chest and Stockpile.
            if (!menuBar.isOpen && value != Tab.Quit && value != Tab.Controls && value != Tab.Options)
            {
                switch (tabState)
                {
                    case State.Normal:
                    case State.Heater:
                    case State.Cooker:
                    case State.NPC:
                    case State.Dryer:
                        AudioManager.Instance.Click();
                        break;
                }
                menuBar.Open();
                uiBackground.enabled = true;
            }

            // Tear down the outgoing tab, using currentTab, which still holds the old value. On
            // the Inventory tab the inventory and side windows are soft-closed, except the
            // stockpile, which gets a full Close. Leaving a pausing window sets Time.timeScale
            // back to 1.
            switch (currentTab)
            {
                case Tab.Inventory:
                    inventoryTab.SetInactive();
                    inventory.SoftClose();
                    if (tabState == State.Chest)
                        chest.SoftClose();
                    else if (tabState == State.Cooker)
                        cooker.SoftClose();
                    else if (tabState == State.Dryer)
                        dryer.SoftClose();
                    else if (tabState == State.Heater)
                        heater.SoftClose();
                    else if (tabState == State.Stockpile)
                        stockpile.Close();
                    else if (tabState == State.NPC)
                        npc.SoftClose();
                    break;
                case Tab.Character:
                    characterTab.SetInactive();
                    character.Close();
                    break;
                case Tab.Craft:
                    craftTab.SetInactive();
                    craft.SoftClose();
                    break;
                case Tab.Quest:
                    questsTab.SetInactive();
                    quests.Close();
                    break;
                case Tab.Technologies:
                    technologiesTab.SetInactive();
                    technologies.Close();
                    break;
                case Tab.DNA:
                    dnaTab.SetInactive();
                    break;
                case Tab.Quit:
                    quit.Close();
                    Time.timeScale = 1;
                    break;
                case Tab.Options:
                    options.Close();
                    Time.timeScale = 1;
                    break;
                case Tab.Controls:
                    controls.Close();
                    Time.timeScale = 1;
                    break;
            }

            // Bring up the incoming tab now that the old one is closed.
            switch (value)
            {
                // None closes the side window fully and resets TabState to Normal, which moves the
                // inventory back to -410. It then fully closes craft and inventory, hides the menu
                // bar and background, and returns GameManager to Playing. A click plays for every
                // state except Chest.
                case Tab.None:
                    if (tabState == State.Chest)
                        chest.Close();
                    else if (tabState == State.Cooker)
                    {
                        cooker.Close();
                        AudioManager.Instance.Click();
                    }
                    else if (tabState == State.Dryer)
                    {
                        dryer.Close();
                        AudioManager.Instance.Click();
                    }
                    else if (tabState == State.Heater)
                    {
                        heater.Close();
                        AudioManager.Instance.Click();
                    }
                    else if (tabState == State.NPC)
                    {
                        npc.Close();
                        AudioManager.Instance.Click();
                    }
                    else
                        AudioManager.Instance.Click();
                    TabState = State.Normal;
                    craft.Close();
                    inventory.Close();
                    menuBar.Close();
                    uiBackground.enabled = false;
                    GameManager.Instance.State = GameState.Playing;
                    break;
                case Tab.Inventory:
                    inventoryTab.SetActive();
                    inventory.Open();
                    // The container Open* helpers call the window's Open before switching to this
                    // tab, so isOpen is checked to avoid opening it a second time; the check also
                    // lets a soft-closed window reopen when the player returns to the inventory
                    // tab.
                    if (tabState == State.Chest)
                    {
                        if (!chest.isOpen) chest.Open();
                    }
                    else if (tabState == State.Cooker)
                    {
                        if (!cooker.isOpen) cooker.Open();
                    }
                    else if (tabState == State.Dryer)
                    {
                        if (!dryer.isOpen) dryer.Open();
                    }
                    else if (tabState == State.Heater)
                    {
                        if (!heater.isOpen) heater.Open();
                    }
                    else if (tabState == State.Stockpile)
                    {
                        if (!stockpile.isOpen) stockpile.Open();
                    }
                    else if (tabState == State.NPC)
                    {
                        if (!npc.isOpen) npc.Open();
                    }
                    break;
                case Tab.Character:
                    characterTab.SetActive();
                    character.Open();
                    break;
                case Tab.Craft:
                    craftTab.SetActive();
                    // OpenCraft(CraftingTable) has already opened this window with a table, so it
                    // is only opened here when it is not already open.
                    if(!craft.isOpen) craft.Open();
                    break;
                case Tab.Quest:
                    questsTab.SetActive();
                    quests.Open();
                    break;
                case Tab.Technologies:
                    technologiesTab.SetActive();
                    technologies.Open();
                    break;
                case Tab.DNA:
                    dnaTab.SetActive();
                    break;
                case Tab.Quit:
                    // The exit-to-map button is re-evaluated each time the quit window opens,
                    // since checkpoint and underground status can change during play.
                    CheckAllowExitToMap();
                    quit.Open();
                    // Time is frozen while the quit, options or controls window is up; leaving the
                    // tab restores it above.
                    Time.timeScale = 0;
                    break;
                case Tab.Options:
                    options.Open();
                    Time.timeScale = 0;
                    break;
                case Tab.Controls:
                    controls.Open();
                    Time.timeScale = 0;
                    break;
            }

            // Assigned last, so both switches above still see the old tab in currentTab.
            currentTab = value;
        }
    }

    /// <summary>
    /// Raised again from the inventory's own ItemAdded and ItemRemoved events, which Start
    /// subscribes to.
    /// </summary>
    public event Inventory.ItemDelegate InventoryItemAdded;
    public event Inventory.ItemDelegate InventoryItemRemoved;

    /// <summary>
    /// The null check keeps raising the event from throwing when nothing has subscribed.
    /// </summary>
    private void OnItemAdded(int itemID, int quantity)
    {
        if (InventoryItemAdded != null)
        {
            InventoryItemAdded(itemID, quantity);
        }
    }
    private void OnItemRemoved(int itemID, int quantity)
    {
        if (InventoryItemRemoved != null)
        {
            InventoryItemRemoved(itemID, quantity);
        }
    }
    /// <summary>
    /// Disables the button when the region has a map that forbids exit, or when the player has a
    /// checkpoint or is underground; otherwise enables it. A null map skips the first test and
    /// falls through to the player checks.
    /// </summary>
    private void CheckAllowExitToMap()
    {
        if (Region.Instance.map != null && !Region.Instance.map.allowExitToMap)
        {
            exitToMap.interactable = false;
            return;
        }
        else if (GameManager.Instance.player.HasCheckpoint() || GameManager.Instance.player.Entity.IsInUnderground())
        {
            exitToMap.interactable = false;
            return;
        }
        exitToMap.interactable = true;
    }

    //Menu Objects
    public Tooltip tooltip;
    /// <summary>
    /// Menu bar holding the main tabs; its isOpen decides whether a tab change must open it.
    /// </summary>
    public Window menuBar;
    public Inventory inventory;
    public CraftWindow craft;
    public Window character;
    public Window technologies;
    public Window dna;

    public ChestWindow chest;
    public QuestWindow quests;
    public NPCWindow npc;
    public StockpileWindow stockpile;
    public HeaterWindow heater;
    public CookerWindow cooker;
    public DryerWindow dryer;

    public AssignWorkerWindow assignWorker;
    public CreateCityWindow createCity;

    public Window options;
    public Window controls;
    public Window quit;
    public SelectCity selectCity;
    public SelectJob selectJob;
    public SelectWorker selectWorker;

    public Canvas uiBackground;
    /// <summary>
    /// Panel moved vertically by the TabState setter.
    /// </summary>
    public RectTransform inventoryTransform;
    public UnityEngine.UI.Button exitToMap;
    
    public MainTab inventoryTab;
    public MainTab characterTab;
    public MainTab craftTab;
    public MainTab questsTab;
    public MainTab technologiesTab;
    public MainTab dnaTab;

    //Menu Manager Objects
    private HotbarSlot[] hotbarSlots = new HotbarSlot[10];
    private HotbarSlot[] secondaryHotbarSlots = new HotbarSlot[10];
    private HotbarSlotViewer[] hotbarSlotsViewer = new HotbarSlotViewer[10];

    /// <summary>
    /// Resolved in Start from the player entity, so it is null before Start. SelectSlot,
    /// SetDraggingItem and ItemChanged all write to it.
    /// </summary>
    [HideInInspector]
    public EntityManager.Hands hands;



    private static MenuManager instance;
    /// <summary>
    /// Starts true; SetDraggingItem and RemoveDraggingItem keep it in step with draggingItem
    /// afterwards.
    /// </summary>
    private bool dragging = true;

    //Drag Item
    private ItemStack draggingItem;
    /// <summary>
    /// Parent that a dragged item's transform is moved under while it follows the pointer.
    /// </summary>
    public RectTransform dragItemParent;

    [HideInInspector]
    public int selectedSlot = 0;
    IEnumerator animTimer;

    /// <summary>
    /// Filled by RegisterDefault and reset in registration order by SetDefaults.
    /// </summary>
    List<IDefaultValue> defaults = new List<IDefaultValue>();

    /// <summary>
    /// True once an instance has run Awake.
    /// </summary>
    public static bool isActive
    {
        get { return instance != null; }
    }
    public static MenuManager Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        // Singleton assignment; a later instance's Awake replaces this reference.
        instance = this;

        // Background stays hidden until a main tab opens the menu bar.
        uiBackground.enabled = false;
    }

    public void SetHotbar(int hotbarNumber, HotbarSlot slot)
    {
        // Hotbar numbers are 1-based: 1 maps to index 0 and 10 to index 9; 0 or 11 throws
        // IndexOutOfRangeException. The same rule holds for the getters and setters below.
        hotbarSlots[hotbarNumber - 1] = slot;
    }

    public HotbarSlot GetHotbar(int hotbarNumber)
    {
        return hotbarSlots[hotbarNumber - 1];
    }

    public void SetHotbarViewer(int hotbarNumber, HotbarSlotViewer viewer)
    {
        hotbarSlotsViewer[hotbarNumber - 1] = viewer;
    }

    public HotbarSlotViewer GetHotbarViewer(int hotbarNumber)
    {
        return hotbarSlotsViewer[hotbarNumber - 1];
    }

    public void SetSecondaryHotbar(int hotbarNumber, HotbarSlot slot)
    {
        secondaryHotbarSlots[hotbarNumber - 1] = slot;
    }

    public HotbarSlot GetSecondaryHotbar(int hotbarNumber)
    {
        return secondaryHotbarSlots[hotbarNumber - 1];
    }

    public bool Dragging
    {
        get { return dragging; }
        set { dragging = value; }
    }

    public ItemStack DraggingItem
    {
        get { return draggingItem; }
    }

    public void SetDraggingItem(ItemStack item)
    {
        SetDraggingItem(item, null);
    }

    /// <summary>
    /// Sets the current dragging item in the dragging item holder
    /// Will also set data needed to know where to return the item if not placed in a slot
    /// The previous parent must be a RectTransform
    /// </summary>
    public void SetDraggingItem(ItemStack item, Transform previousParent)
    {
        // Uses Unity's object truthiness, so a destroyed ItemStack counts as no item and clears
        // the drag.
        if (item)
        {
            item.previousParent = previousParent;

            dragging = true;
            // worldPositionStays is false, so the item keeps its local layout values under the
            // drag parent.
            item.transform.SetParent(dragItemParent, false);
            draggingItem = item;
        }
        else
        {
            dragging = false;
            draggingItem = null;
        }
        // The hands are refreshed on both branches, so picking up or dropping an item changes what
        // is held.
        hands.UpdateItemOnHand();
    }

    public void RemoveDraggingItem()
    {
        // Does nothing when no item is being dragged; otherwise the item's GameObject is destroyed
        // and the drag state is cleared.
        if (draggingItem != null)
        {
            Destroy(draggingItem.gameObject);
            draggingItem = null;
            dragging = false;

            //DO NOT HANDLE THE ITEM UPDATE HERE
            //BACK IN SetDraggingItem THE CALL IS AGAIN MADE
            //IT WILL CAUSE THE HOTBAR ITEM TO BE RESELECTED
            //THIS FUNCTION IS USED FOR CLEANING UP THE "DraggingItem" OBJECT
        }
    }

    void Start()
    {
        // Subscribed in Start rather than Awake so the inventory reference is set up first;
        // nothing here unsubscribes.
        inventory.ItemAdded += OnItemAdded;
        inventory.ItemRemoved += OnItemRemoved;

        hands = GameManager.Instance.player.Entity.GetComponent<EntityManager.Hands>();
    }

    /// <summary>
    /// Keys are only read in the Menu and Playing states, and not while an input field has focus,
    /// so typing does not switch tabs or slots.
    /// </summary>
    void Update()
    {
        switch (GameManager.Instance.State)
        {
            case GameState.Menu:
            case GameState.Playing:
                if (!GameManager.Instance.IsInputFieldSelected())
                {
                    // The mouse wheel changes slots only when the pointer is off the UI canvases
                    // and neither Alt key is held.
                    if (!PointerOverCanvas.over)
                    {
                        bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

                        bool up = cInput.GetKey("WheelUp");
                        bool down = cInput.GetKey("WheelDown");

                        //if no alt pressed then select slot
                        if (!alt && up)
                        {
                            // Wraps around: from slot 10, wheel up goes to 1; with nothing
                            // selected (0) it goes to 1.
                            int nextSlot = selectedSlot;
                            nextSlot++;
                            if (nextSlot > 10) nextSlot = 1;
                            SelectSlot(nextSlot);
                        }
                        else if (!alt && down)
                        {
                            // From slot 1, wheel down gives 0 and wraps to 10; with nothing
                            // selected, 0 - 1 = -1 also wraps to 10.
                            int previousSlot = selectedSlot;
                            previousSlot--;
                            if (previousSlot <= 0) previousSlot = 10;
                            SelectSlot(previousSlot);
                        }
                    }

                    // With no tab open, the Menu key opens Quit; with any tab open, it closes
                    // everything.
                    if (cInput.GetKeyDown("Menu"))
                    {
                        if (CurrentTab == Tab.None)
                            CurrentTab = Tab.Quit;
                        else
                            CurrentTab = Tab.None;
                    }

                    // TabMenu opens the inventory from no tab and closes any open tab.
                    if (cInput.GetKeyDown("TabMenu"))
                    {
                        if (CurrentTab == Tab.None)
                            OpenInventory();
                        else
                            CurrentTab = Tab.None;
                    }

                    if (CurrentTab != Tab.None && cInput.GetKeyDown("Interact"))
                    {
                        //when the interact button is pressed in game and one of the menus
                        //is fully open it should not be closed.
                        //Next frame the menu bar is however still active and will be closed
                        //here we wait one frame in case there was an interact button press
                        //resulting in the menu closing and setting it to none
                        StartCoroutine(DelayClose());
                    }


                    // Each key toggles its tab through the Open* helpers; if several are pressed
                    // in one frame, they apply in this order and the last one wins.
                    if (cInput.GetKeyDown("Inventory"))
                        OpenInventory();
                    if (cInput.GetKeyDown("Character"))
                        OpenCharacter();
                    if (cInput.GetKeyDown("Craft"))
                        OpenCraft();
                    if (cInput.GetKeyDown("Quests"))
                        OpenQuests();
                    if (cInput.GetKeyDown("Technologies"))
                        OpenTechnologies();

                    // The number keys pick slots directly; Hotbar0 maps to slot 10.
                    if (cInput.GetKeyDown("Hotbar1"))
                    {
                        SelectSlot(1);
                    }
                    if (cInput.GetKeyDown("Hotbar2"))
                    {
                        SelectSlot(2);
                    }
                    if (cInput.GetKeyDown("Hotbar3"))
                    {
                        SelectSlot(3);
                    }
                    if (cInput.GetKeyDown("Hotbar4"))
                    {
                        SelectSlot(4);
                    }
                    if (cInput.GetKeyDown("Hotbar5"))
                    {
                        SelectSlot(5);
                    }
                    if (cInput.GetKeyDown("Hotbar6"))
                    {
                        SelectSlot(6);
                    }
                    if (cInput.GetKeyDown("Hotbar7"))
                    {
                        SelectSlot(7);
                    }
                    if (cInput.GetKeyDown("Hotbar8"))
                    {
                        SelectSlot(8);
                    }
                    if (cInput.GetKeyDown("Hotbar9"))
                    {
                        SelectSlot(9);
                    }
                    if (cInput.GetKeyDown("Hotbar0"))
                    {
                        SelectSlot(10);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Waits one frame, then closes all tabs; it is started by the Interact key handling in Update.
    /// </summary>
    IEnumerator DelayClose()
    {
        yield return null;
        CurrentTab = Tab.None;
    }

    public void SetTooltip(string langCode, string extra)
    {
        tooltip.SetTooltip(langCode, extra);
    }

    public void RegisterDefault(IDefaultValue dv)
    {
        // Duplicates are not checked, so registering twice resets that value twice.
        defaults.Add(dv);
    }

    public void SetDefaults()
    {
        for(int i=0; i<defaults.Count; i++)
        {
            defaults[i].SetDefault();
        }
    }

    /// <summary>
    /// The request is ignored while the hands refuse a change. Re-choosing the current slot does
    /// nothing; otherwise every viewer is unselected, the chosen one is highlighted, and both hands
    /// take the primary and secondary hotbar stacks with the same number.
    /// </summary>
    public void SelectSlot(int hotbarNumber)
    {
        if (!hands.CanChangeHandItem()) return;

        if (selectedSlot != hotbarNumber)
        {
            selectedSlot = hotbarNumber;
            UnselectAllHotbars();
            GetHotbarViewer(hotbarNumber).hotbarItem.Select();
            hands.MainHand = GetHotbar(hotbarNumber).ItemStack;
            hands.SecondaryHand = GetSecondaryHotbar(hotbarNumber).ItemStack;
        }
    }

    /// <summary>
    /// Returns null when no slot has been chosen (selectedSlot 0).
    /// </summary>
    public ItemStack MainSelectedItem()
    {
        ItemStack item = null;
        if (selectedSlot > 0)
        {
            item = GetHotbar(selectedSlot).ItemStack;
        }
        return item;
    }

    /// <summary>
    /// Returns the secondary hotbar stack for the chosen slot, or null when none is chosen.
    /// </summary>
    public ItemStack SecondarySelectedItem()
    {
        ItemStack item = null;
        if (selectedSlot > 0)
        {
            return GetSecondaryHotbar(selectedSlot).ItemStack;
        }
        return item;
    }

    /// <summary>
    /// When not dragging, copies the chosen slot's stacks into the hands again, or empties both
    /// hands when no slot is chosen.
    /// </summary>
    public void ItemChanged()
    {
        //Do not change value ingame when an item is being dragged
        //This is activated when an item is being dragged over a hotbar slot
        if (!DraggingItem)
        {
            if (selectedSlot > 0)
            {
                hands.MainHand = GetHotbar(selectedSlot).ItemStack;
                hands.SecondaryHand = GetSecondaryHotbar(selectedSlot).ItemStack;
            }
            else
            {
                hands.MainHand = null;
                hands.SecondaryHand = null;
            }
        }
    }

    /// <summary>
    /// Needs every viewer entry to be filled; an empty one throws here.
    /// </summary>
    private void UnselectAllHotbars()
    {
        for (int i=0; i<hotbarSlotsViewer.Length; i++)
        {
            hotbarSlotsViewer[i].hotbarItem.Unselect();
        }
    }

    /// <summary>
    /// True when any one of these windows is open; chest, NPC, quest and technology windows do not
    /// count.
    /// </summary>
    public bool CanChangeHotItems
    {
        get
        {
            return inventory.isOpen ||
                craft.isOpen ||
                cooker.isOpen ||
                dryer.isOpen ||
                heater.isOpen ||
                character.isOpen ||
                stockpile.isOpen;
        }
    }

    /// <summary>
    /// Pressing for the tab already shown closes all menus. The FromMenu variant below always
    /// assigns the tab, and because the setter ignores a repeat, it never closes it.
    /// </summary>
    public void OpenInventory()
    {
        if (CurrentTab == Tab.Inventory) { CurrentTab = Tab.None; return; }
        CurrentTab = Tab.Inventory;
    }

    public void OpenInventoryFromMenu()
    {
        CurrentTab = Tab.Inventory;
    }

    public void OpenCharacter()
    {
        if (CurrentTab == Tab.Character) { CurrentTab = Tab.None; return; }
        CurrentTab = Tab.Character;
    }

    public void OpenCharacterFromMenu()
    {
        CurrentTab = Tab.Character;
    }

    public void OpenCraft()
    {
        if (CurrentTab == Tab.Craft) { CurrentTab = Tab.None; return; }
        CurrentTab = Tab.Craft;
    }

    /// <summary>
    /// The craft window is opened with the table and its localized name before the tab switch, so
    /// the setter sees craft.isOpen and does not reopen it. If Craft is already the current tab,
    /// the window still gets the new table.
    /// </summary>
    public void OpenCraft(CraftingTable craftingTable)
    {
        craft.Open(LanguageManager.Instance.GetItemName(craftingTable.WorldItem.misc), craftingTable);
        CurrentTab = Tab.Craft;
    }

    public void OpenCraftFromMenu()
    {
        CurrentTab = Tab.Craft;
    }

    public void OpenQuests()
    {
        if (CurrentTab == Tab.Quest) { CurrentTab = Tab.None; return; }
        CurrentTab = Tab.Quest;
    }

    public void OpenQuestsFromMenu()
    {
        CurrentTab = Tab.Quest;
    }

    public void OpenTechnologies()
    {
        if (CurrentTab == Tab.Technologies) { CurrentTab = Tab.None; return; }
        CurrentTab = Tab.Technologies;
    }

    public void OpenTechnologiesFromMenu()
    {
        CurrentTab = Tab.Technologies;
    }

    public void OpenDNA()
    {
        if (CurrentTab == Tab.DNA) { CurrentTab = Tab.None; return; }
        CurrentTab = Tab.DNA;
    }

    public void OpenDNAFromMenu()
    {
        CurrentTab = Tab.DNA;
    }

    //local

    private const string l_inventory = "Inventory";
    private const string l_craft = "Craft";
    private const string l_quests = "Quests";
    private const string l_character = "Character";
    private const string l_technologies = "Technologies";
    private const string l_dna = "DNA";

    //openned contents

    private const string l_chest = "Chest";
    private const string l_stockpile = "Stockpile";
    private const string l_cooker = "Cooker";
    private const string l_heater = "Heater";

    private const string l_expanded = "Expanded";
    private const string l_controls = "Controls";
    private const string l_menu = "Menu";
    private const string l_tabMenu = "TabMenu";
    private const string l_quitMenu = "Quit Menu";

    //for both pc and consoles
    private const string l_rightClick = "RightClick";
    private const string l_wheelUp = "WheelUp";
    private const string l_wheelDown = "WheelDown";

    private const string l_interact = "Interact";

    private const string l_hotbar1 = "Hotbar1";
    private const string l_hotbar2 = "Hotbar2";
    private const string l_hotbar3 = "Hotbar3";
    private const string l_hotbar4 = "Hotbar4";
    private const string l_hotbar5 = "Hotbar5";
    private const string l_hotbar6 = "Hotbar6";
    private const string l_hotbar7 = "Hotbar7";
    private const string l_hotbar8 = "Hotbar8";
    private const string l_hotbar9 = "Hotbar9";
    private const string l_hotbar0 = "Hotbar0";





    /// <summary>
    /// Order matters: the window is opened first, then TabState positions the inventory from
    /// chest.slots.Count, then the switch to Inventory opens the inventory and finds the chest
    /// already open.
    /// </summary>
    public void OpenChest(Chest chest)
    {
        this.chest.Open(LanguageManager.Instance.GetItemName(chest.WorldItem.misc), chest);
        TabState = State.Chest;
        CurrentTab = Tab.Inventory;
    }

    /// <summary>
    /// Same order as OpenChest: fill the window, move the inventory for this state, then show the
    /// inventory tab.
    /// </summary>
    public void OpenCooker(Cooker cooker)
    {
        this.cooker.Open(cooker);
        TabState = State.Cooker;
        CurrentTab = Tab.Inventory;
    }

    public void OpenDryer(Dryer dryer)
    {
        this.dryer.Open(dryer);
        TabState = State.Dryer;
        CurrentTab = Tab.Inventory;
    }

    public void OpenHeater(Heater heater)
    {
        this.heater.Open(heater);
        TabState = State.Heater;
        CurrentTab = Tab.Inventory;
    }

    /// <summary>
    /// The stockpile window is filled from the city before TabState reads its slot count.
    /// </summary>
    public void OpenStockpile(City city)
    {
        stockpile.Open(city);
        TabState = State.Stockpile;
        CurrentTab = Tab.Inventory;
    }

    /// <summary>
    /// The NPC window uses a fixed inventory offset of -725, so only the order of tab and window
    /// matters here.
    /// </summary>
    public void OpenNPCWindow(EntityManager.NPCData npcData)
    {
        npc.Open(npcData);
        TabState = State.NPC;
        CurrentTab = Tab.Inventory;
    }

    /// <summary>
    /// Opens without the menu bar and pauses time until another tab is chosen.
    /// </summary>
    public void OpenQuit()
    {
        CurrentTab = Tab.Quit;
    }

    public void OpenOptions()
    {
        CurrentTab = Tab.Options;
    }

    public void OpenControls()
    {
        CurrentTab = Tab.Controls;
    }

    /// <summary>
    /// Returns to None, which closes every window, resets TabState and sets the game back to
    /// Playing.
    /// </summary>
    public void CloseAll()
    {
        CurrentTab = Tab.None;
    }
}
