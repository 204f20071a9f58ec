/*
 * Lists craftable items as pooled Recipe objects inside pooled CraftSlot cells, shows the details
 * of the selected one and crafts it over time. Start fills both pools and creates the minSlots
 * base cells; each Open rescans the inventory into a per-item-id count, rebuilds the list and
 * clears the selection. Items come from defaultItems when no crafting table is bound, otherwise
 * from the table, filtered by the player's age and the search text. The quantity checks read only
 * that count, so ScanInventory must run before them. DoCraft crafts one unit at a time, rechecking
 * and consuming ingredients for each.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CraftWindow : Window
{
    public TextMeshProUGUI headerText;
    public string noTableText;
    public TMP_InputField searchBox;
    public Button searchClose;
    public CraftSlot slotPrefab;
    public Recipe recipePrefab;
    /// <summary>
    /// Number of cells always kept in slotArea: Clear never trims below it, and it also sizes the
    /// initial cell pool and, at 70% rounded down, the recipe pool (20 gives 14).
    /// </summary>
    public int minSlots;
    [HideInInspector]
    public List<Recipe> recipes;
    [HideInInspector]
    public List<CraftSlot> slots;
    public RectTransform slotArea;
    [HideInInspector]
    public List<Item> defaultItems = new List<Item>();
    [Header("Item Description")]
    public ScrollRect scrollRect;
    public Image itemIcon;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI itemClass;
    public RectTransform powerPanel;
    public TextMeshProUGUI powerValue, powerType, qtdCrafted;
    public TextMeshProUGUI description;
    public RectTransform ingredientsPanel;
    public Ingredient[] ingredients;
    public RectTransform resistancesPanel;
    public RectTransform heatPanel;
    public RectTransform coldPanel;
    public TextMeshProUGUI heatValue, coldValue;
    public Slider craftBar;
    public TMP_InputField craftQuantity;
    public Button minusButton;
    public Button plusButton;
    public Button plusTenButton;
    public Button craftButton;
    public RectTransform requiredTechContainer;
    public TextMeshProUGUI requiredTechName;

    public SFX craftStart;
    public SFX craftEnd;

    private Recipe selectedRecipe;

    /// <summary>
    /// True while DoCraft runs; cleared whenever a craft finishes, aborts or is stopped.
    /// </summary>
    private bool crafting;

    /// <summary>
    /// Item id to total quantity over hotbar and inventory slots, a snapshot that goes stale until
    /// the next ScanInventory.
    /// </summary>
    private Dictionary<int, int> itemsInInventory;
    private Queue<CraftSlot> slotPool;
    private Queue<Recipe> recipePool;

    /// <summary>
    /// Null when the window is open without a table, which makes SetRecipes use defaultItems as the
    /// item source.
    /// </summary>
    private CraftingTable craftingTable;

    protected override void Start()
    {
        // The SFX fields are replaced by the instances AudioManager.Spawn returns, parented to
        // this window.
        craftStart = AudioManager.Instance.Spawn(craftStart, transform, false);
        craftEnd = AudioManager.Instance.Spawn(craftEnd, transform, false);

        base.Start();

        // noTableText is a language key, looked up here and again in Close.
        headerText.text = LanguageManager.Instance.GetString(noTableText);

        itemsInInventory = new Dictionary<int, int>();

        slotPool = new Queue<CraftSlot>(minSlots);
        recipePool = new Queue<Recipe>();
        recipes = new List<Recipe>(minSlots);
        slots = new List<CraftSlot>(minSlots);
        
        InitCraftPool(minSlots);
        InitRecipePool((int)(minSlots * .7f));

        InitSlots();

        // Switching tabs rebuilds the list with the current search text.
        ChangeTab += TabChanged;
        LayoutRebuilder.MarkLayoutForRebuild(scrollRect.transform as RectTransform);
    }

    /// <summary>
    /// Binds a crafting table and gives it a reference back; Close releases both. The inventory is
    /// scanned before the list is rebuilt.
    /// </summary>
    public void Open(string title, CraftingTable craftingTable)
    {
        headerText.text = title;

        this.craftingTable = craftingTable;
        craftingTable.craftWindow = this;

        ScanInventory();
        SetRecipes();
        ClearSelectedRecipe();

        craftBar.value = 0f;

        GameManager.Instance.RegisterOpenWindow(this, craftingTable.transform.position);

        base.Open();
    }

    /// <summary>
    /// Keeps whatever table is bound; after Close it is null, so this path lists defaultItems.
    /// </summary>
    public override void Open()
    {
        ScanInventory();
        SetRecipes();
        ClearSelectedRecipe();

        craftBar.value = 0f;

        base.Open();
    }

    /// <summary>
    /// Hides every detail widget, resets the quantity to 1 and disables all crafting controls.
    /// </summary>
    public void ClearSelectedRecipe()
    {
        selectedRecipe = null;

        itemIcon.gameObject.SetActive(false);

        itemName.text = string.Empty;
        qtdCrafted.text = string.Empty;

        itemClass.gameObject.SetActive(false);
        powerPanel.gameObject.SetActive(false);
        resistancesPanel.gameObject.SetActive(false);

        description.enabled = false;

        ingredientsPanel.gameObject.SetActive(false);
        requiredTechContainer.gameObject.SetActive(false);

        craftQuantity.text = 1.ToString();
        
        craftQuantity.interactable = false;
        minusButton.interactable = false;
        plusButton.interactable = false;
        plusTenButton.interactable = false;
        craftButton.interactable = false;
    }

    /// <summary>
    /// Stops a running DoCraft along with all other coroutines. Only the table path of Open
    /// registers the window, so only then is it unregistered here.
    /// </summary>
    public override void Close()
    {
        StopAllCoroutines();
        crafting = false;

        if (craftingTable)
        {
            craftingTable.Closed();
            craftingTable = null;

            headerText.text = LanguageManager.Instance.GetString(noTableText);
            GameManager.Instance.UnregisterOpenWindow(this);
        }

        searchBox.text = string.Empty;

        base.Close(false);
    }

    /// <summary>
    /// Hides the window but keeps the table, the search text and any running craft.
    /// </summary>
    public void SoftClose()
    {
        base.Close(false);
    }

    public void SetTitle(string title)
    {
        headerText.text = title;
    }

    private void TabChanged(object sender, EventArgs args)
    {
        SetRecipes();
    }

    public void SetRecipes()
    {
        // Clear empties every cell and trims back to minSlots before the list is refilled.
        Clear();

        string searchString = searchBox.text.Trim();

        if (string.IsNullOrEmpty(searchString))
            searchClose.gameObject.SetActive(false);
        else
            searchClose.gameObject.SetActive(true);

        // Index of the next free cell, always equal to recipes.Count, so cells are filled in item
        // order and new ones are added once the base cells run out.
        int lastSlot = 0;

        if (craftingTable == null)
        {
            for (int i = 0; i < defaultItems.Count; i++)
            {
                if (GameManager.Instance.player.currentAge >= defaultItems[i].requiredAge)
                {
                    // Matches the localized name, key item.<itemName>.name, case-insensitively
                    // anywhere in it: searching axe matches Stone Axe. An empty search matches
                    // every item.
                    bool containsSearchWords = LanguageManager.Instance.GetString("item." + defaultItems[i].itemName + ".name").IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;

                    if (searchString.Length <= 0 || containsSearchWords)
                    {
                        Recipe recipe = GetRecipeFromPool(defaultItems[i]);
                        // Parented to the window first; the cell's Recipe setter then moves it
                        // under the cell.
                        recipe.transform.SetParent(transform, false);

                        recipes.Add(recipe);

                        if (lastSlot >= slots.Count)
                        {
                            AddSlot();
                        }
                        slots[lastSlot].Recipe = recipe;
                        lastSlot++;
                    }
                }
            }
        }
        else
        {
            // Same filtering as above, over the bound table's items.
            for (int i = 0; i < craftingTable.items.Count; i++)
            {
                if (GameManager.Instance.player.currentAge >= craftingTable.items[i].requiredAge)
                {
                    bool containsSearchWords = LanguageManager.Instance.GetString("item." + craftingTable.items[i].itemName + ".name").IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;

                    if (searchString.Length <= 0 || containsSearchWords)
                    {
                        Recipe recipe = GetRecipeFromPool(craftingTable.items[i]);
                        recipe.transform.SetParent(transform, false);

                        recipes.Add(recipe);

                        if (lastSlot >= slots.Count)
                        {
                            AddSlot();
                        }
                        slots[lastSlot].Recipe = recipe;
                        lastSlot++;
                    }
                }
            }
        }

        CheckCraftables();
    }

    public void InitSlots()
    {
        for (int i = 0; i < minSlots; i++)
        {
            CraftSlot slot = GetSlotFromPool();
            slot.transform.SetParent(slotArea, false);
            slots.Add(slot);
        }
    }

    public CraftSlot AddSlot()
    {
        CraftSlot slot = GetSlotFromPool();
        slot.transform.SetParent(slotArea, false);
        slots.Add(slot);
        return slot;
    }

    /// <summary>
    /// Setting each cell's Recipe to null calls Remove on its recipe. Cells beyond minSlots are
    /// then returned to the pool from the end, so 25 cells with minSlots 20 pool the last 5.
    /// </summary>
    public void Clear()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].Recipe = null;
        }

        recipes.Clear();

        while (slots.Count > minSlots)
        {
            CraftSlot slot = slots[slots.Count - 1];
            SetSlotToPool(slot);
            slots.RemoveAt(slots.Count - 1);
        }
    }

    public void ClearSearch()
    {
        searchBox.text = string.Empty;
    }

    /// <summary>
    /// Sums stacks per item id over the hotbar and the main slots: 3 wood in the hotbar and 5 in
    /// the bag count as 8.
    /// </summary>
    public void ScanInventory()
    {
        itemsInInventory.Clear();

        for (int i = 0; i < MenuManager.Instance.inventory.hotbarSlots.Length; i++)
        {
            ItemStack itemStack = MenuManager.Instance.inventory.hotbarSlots[i].ItemStack;
            if (itemStack)
            {
                if (itemsInInventory.ContainsKey(itemStack.Item.id))
                    itemsInInventory[itemStack.Item.id] += itemStack.Quantity;
                else
                    itemsInInventory.Add(itemStack.Item.id, itemStack.Quantity);
            }
        }

        for (int i = 0; i < MenuManager.Instance.inventory.slots.Length; i++)
        {
            ItemStack itemStack = MenuManager.Instance.inventory.slots[i].ItemStack;
            if (itemStack)
            {
                if (itemsInInventory.ContainsKey(itemStack.Item.id))
                    itemsInInventory[itemStack.Item.id] += itemStack.Quantity;
                else
                    itemsInInventory.Add(itemStack.Item.id, itemStack.Quantity);
            }
        }
    }

    /// <summary>
    /// A Placeholder is satisfied by any mix of its listed items: holding 2 of one and 3 of another
    /// meets a need of 4. Other items need their own id counted at least quantity times; an
    /// uncounted id fails.
    /// </summary>
    public bool HaveQuantity(Item item, int quantity) {
        if(item is Placeholder) {
            var placeholder = item as Placeholder;
            int qtd = 0;
            for(int i=0;i<placeholder.items.Count;i++) {
                if(itemsInInventory.ContainsKey(placeholder.items[i].id)) {
                    qtd += itemsInInventory[placeholder.items[i].id];
                }
            }

            if(qtd >= quantity) {
                return true;
            }

            return false;

        } 

        if(!itemsInInventory.ContainsKey(item.id)) {
            return false;
        }
        
        if(itemsInInventory[item.id] >= quantity) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Same sums as HaveQuantity, returning 0 for items not in the inventory.
    /// </summary>
    public int GetQuantity(Item item) {
        if(item is Placeholder) {
            Placeholder placeholder = item as Placeholder;
            int qtd = 0;
            for(int i=0;i<placeholder.items.Count;i++) {
                if(itemsInInventory.ContainsKey(placeholder.items[i].id)) {
                    qtd += itemsInInventory[placeholder.items[i].id];
                }
            }

            return qtd;
        } else {
            if(itemsInInventory.ContainsKey(item.id)) {
                return itemsInInventory[item.id];
            }
            return 0;
        }
    }

    /// <summary>
    /// Refreshes counts, cell tints and the details. SelectRecipe stops all coroutines, so this
    /// also ends a running DoCraft.
    /// </summary>
    void RecheckRecipes()
    {
        ScanInventory();
        CheckCraftables();

        SelectRecipe(selectedRecipe);
    }

    private void CheckCraftables()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].CheckCraftable();
        }
    }

    /// <summary>
    /// Any craft in progress is cancelled first. With a null recipe only the selection and bar are
    /// reset; the detail widgets keep their previous content.
    /// </summary>
    public void SelectRecipe(Recipe recipe)
    {
        StopAllCoroutines();
        crafting = false;

        craftBar.value = 0f;

        selectedRecipe = recipe;
        
        if (selectedRecipe)
        {
            itemIcon.sprite = selectedRecipe.Item.inventoryIcon;
            itemIcon.gameObject.SetActive(true);

            itemName.text = LanguageManager.Instance.GetItemName(selectedRecipe.Item);

            // When the tech check fails, only the first required tech's name is shown, looked up
            // under techName plus " Name".
            if (GameManager.Instance.player.HasTechnology(recipe.Item.requiredTech))
                requiredTechContainer.gameObject.SetActive(false);
            else
            {
                requiredTechName.text = LanguageManager.Instance.GetString(recipe.Item.requiredTech[0].techName + " Name");
                requiredTechContainer.gameObject.SetActive(true);
            }

            description.text = LanguageManager.Instance.GetItemDescription(selectedRecipe.Item);
            description.enabled = description.text != "";

            itemClass.text = LanguageManager.Instance.GetItemClass(selectedRecipe.Item);
            if (string.IsNullOrEmpty(itemClass.text))
                itemClass.gameObject.SetActive(false);
            else
                itemClass.gameObject.SetActive(true);

            // Units produced per craft; the xN label is shown only when it is not 1.
            int craftQnt = selectedRecipe.Item.craftQuantity;

            if(craftQnt == 1)
                qtdCrafted.text = string.Format("");
            else
                qtdCrafted.text = string.Format("x{0}", craftQnt);

            // The power panel shows damage for weapons, defense for armor and strength for tools;
            // other items hide it.
            if (selectedRecipe.Item is Weapon)
            {
                powerPanel.gameObject.SetActive(true);
                resistancesPanel.gameObject.SetActive(false);
                powerValue.text = (selectedRecipe.Item as Weapon).damage.ToString();
                powerType.text = LanguageManager.Instance.GetString("stat.Damage");
            }
            else if (selectedRecipe.Item is Armor)
            {
                var armor = selectedRecipe.Item as Armor;

                powerPanel.gameObject.SetActive(true);
                powerValue.text = armor.defense.ToString();
                powerType.text = LanguageManager.Instance.GetString("stat.Defense");

                // Resistances are shown only for armor with a nonzero heat or cold value, each
                // sub-panel only for its own nonzero value.
                if(armor.heatRes!=0 || armor.coldRes!=0) {
                    if(armor.heatRes!=0) {
                        heatValue.text = armor.heatRes.ToString();
                        heatPanel.gameObject.SetActive(true);
                    }else {
                        heatPanel.gameObject.SetActive(false);
                    }

                    if(armor.coldRes!=0) {
                        coldValue.text = armor.coldRes.ToString();
                        coldPanel.gameObject.SetActive(true);
                    }else {
                        coldPanel.gameObject.SetActive(false);
                    }

                    resistancesPanel.gameObject.SetActive(true);
                } else {
                    resistancesPanel.gameObject.SetActive(false);
                }
            }
            else if(selectedRecipe.Item is ToolItem)
            {
                var tool = (selectedRecipe.Item as ToolItem);
                powerPanel.gameObject.SetActive(true);
                resistancesPanel.gameObject.SetActive(false);
                powerValue.text = tool.strength.ToString();
                powerType.text = LanguageManager.Instance.GetString("stat.Power");
            }
            else
            {
                powerPanel.gameObject.SetActive(false);
                resistancesPanel.gameObject.SetActive(false);
                powerValue.text = string.Empty;
                powerType.text = string.Empty;
            }

            ingredientsPanel.gameObject.SetActive(true);
            // The ingredient rows are a fixed array: rows past the recipe's length are blanked
            // with SetItem(null, 0), and recipe entries past the array's length are not shown.
            for (int i = 0; i < ingredients.Length; i++)
            {
                if (i >= selectedRecipe.Item.recipe.Count)
                    ingredients[i].SetItem(null, 0);
                else
                    ingredients[i].SetItem(selectedRecipe.Item.recipe[i].item, selectedRecipe.Item.recipe[i].quantity);
            }

            if(!crafting)
                craftQuantity.text = 1.ToString();

            // Controls unlock only when the recipe is craftable.
            if (recipe.Craftable && !crafting)
            {
                craftQuantity.interactable = true;
                minusButton.interactable = true;
                plusButton.interactable = true;
                plusTenButton.interactable = true;
                craftButton.interactable = true;
            }
            else
            {
                craftQuantity.interactable = false;
                minusButton.interactable = false;
                plusButton.interactable = false;
                plusTenButton.interactable = false;
                craftButton.interactable = false;
            }
        }
    }

    public void MinusQuantity()
    {
        int qnt = int.Parse(craftQuantity.text);

        // The quantity never goes below 1.
        if (qnt > 1)
        {
            qnt -= 1;
            craftQuantity.text = qnt.ToString();
        }
    }

    public void PlusQuantity()
    {
        int qnt = int.Parse(craftQuantity.text);

        qnt += 1;

        craftQuantity.text = qnt.ToString();
    }

    public void PlusTenQuantity()
    {
        int qnt = int.Parse(craftQuantity.text);

        // From 1 the step jumps straight to 10, so repeated presses give 1, 10, 20, 30.
        if (qnt == 1)
            qnt = 10;
        else
            qnt += 10;

        craftQuantity.text = qnt.ToString();
    }

	/// <summary>
	/// Largest count that can be crafted, capped at the request: the minimum over ingredients of
	/// owned divided by needed, rounded down. Needing 2 wood and 1 stone with 7 wood and 5 stone
	/// gives min(3, 5) = 3, so a request of 10 returns 3. A recipe without ingredients returns the
	/// request.
	/// </summary>
	public int EvaluateQuantity(int quantity) {
		int required = int.MaxValue;

		for(int i=0;i<selectedRecipe.Item.recipe.Count;i++) {
			int value = GetQuantity(selectedRecipe.Item.recipe[i].item) / selectedRecipe.Item.recipe[i].quantity;
			if(value < required) {
				required = value;
			}
		}

		if(required >= quantity) {
			return quantity;
		}
		return required;
	}

	/// <summary>
	/// Clamps the typed quantity to between 1 and EvaluateQuantity's result, only for a selected
	/// craftable recipe; unparsable text becomes 1. Text is written back only when it differs.
	/// </summary>
	public void InputQuantityChanged() {
		if(selectedRecipe) {
			if(selectedRecipe.Craftable) {
				int value;
				if(int.TryParse(craftQuantity.text, out value)) {
					int val = EvaluateQuantity(value);

					if(val < 1) val = 1;

					if(val != value) {
						craftQuantity.text = val.ToString();
					}
				} else {
					craftQuantity.text = 1.ToString();
				}
			}
		}
	}

    public void Craft()
    {
        // The field is parsed as is, so it must hold an integer.
        int qnt = int.Parse(craftQuantity.text);

        StartCoroutine(DoCraft(qnt));
    }

    /// <summary>
    /// For each unit: show the remaining count, fill the bar over craftTime, rescan and check every
    /// ingredient, then consume them and add craftQuantity of the item. With quantity 3 and
    /// craftTime 2 this takes about 6 s of scaled frame time and yields 3 × craftQuantity items.
    /// </summary>
    IEnumerator DoCraft(int quantity)
    {
        crafting = true;

        craftQuantity.interactable = false;
        minusButton.interactable = false;
        plusButton.interactable = false;
        plusTenButton.interactable = false;
        craftButton.interactable = false;

        float craftTime = selectedRecipe.Item.craftTime;

        for(var qtd = quantity; qtd > 0; qtd--)
		{
            craftQuantity.text = qtd.ToString();

            // The start sound is skipped for crafts shorter than half a second.
            if(craftTime >= 0.5f)
                craftStart.Play();

            for (float timer = 0; timer < craftTime; timer += Time.deltaTime)
            {
                craftBar.value = Utils.NormalizeClamped(timer, 0f, craftTime);
                
                yield return null;
            }

            // The inventory may have changed during the wait, so counts are refreshed before the
            // final check.
            ScanInventory();

            for (int i = 0; i < selectedRecipe.Item.recipe.Count; i++)
            {
                int quantityRequired = selectedRecipe.Item.recipe[i].quantity;
                // check one more time
                if (!HaveQuantity(selectedRecipe.Item.recipe[i].item, quantityRequired))
                {
                    // A shortfall ends the craft before anything is removed and skips the list
                    // refresh below; units already crafted stay crafted.
                    craftBar.value = 0f;
                    crafting = false;
                    yield break;
                }
            }

            // Removal starts only after every ingredient passed the check, so a unit is consumed
            // whole or not at all.
            for (int i = 0; i < selectedRecipe.Item.recipe.Count; i++)
            {
                int quantityRequired = selectedRecipe.Item.recipe[i].quantity;
                MenuManager.Instance.inventory.RemoveItem(selectedRecipe.Item.recipe[i].item, quantityRequired);
            }

            MenuManager.Instance.inventory.AddItem(selectedRecipe.Item, selectedRecipe.Item.craftQuantity, true);

            craftBar.value = 0f;

            craftEnd.Play();
        }
        crafting = false;

        // After the last unit the counts, list and details are rebuilt, which sets the controls
        // from the recipe's Craftable state.
        ScanInventory();
        SetRecipes();
        SelectRecipe(selectedRecipe);
    }

    private void InitCraftPool(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            slotPool.Enqueue(Instantiate<CraftSlot>(slotPrefab));
        }
    }

    private void InitRecipePool(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            Recipe recipe = Instantiate<Recipe>(recipePrefab);
            recipe.craftWindow = this;
            recipePool.Enqueue(recipe);
        }
    }

    public CraftSlot GetSlotFromPool()
    {
        // Falls back to a new instance when the pool is empty, so the pool never limits the cell
        // count.
        if (slotPool.Count == 0)
            return Instantiate<CraftSlot>(slotPrefab);
        return slotPool.Dequeue();
    }

    public void SetSlotToPool(CraftSlot slot)
    {
        // Detaches the cell to the scene root at the origin before queuing it.
        slot.transform.SetParent(null, false);
        slot.transform.position = Vector3.zero;
        slotPool.Enqueue(slot);
    }

    public Recipe GetRecipeFromPool(Item item)
    {
        // Pooled recipes already carry craftWindow; new ones get it here. Either way Item is set
        // to the requested item.
        if (recipePool.Count == 0)
        {
            Recipe recipe = Instantiate<Recipe>(recipePrefab);
            recipe.craftWindow = this;
            recipe.Item = item;
            return recipe;
        }

        Recipe r = recipePool.Dequeue();
        r.Item = item;
        return r;
    }

    public void SetRecipeToPool(Recipe recipe)
    {
        // Same detaching as SetSlotToPool, for recipes.
        recipe.transform.SetParent(null, false);
        recipe.transform.position = Vector3.zero;
        recipePool.Enqueue(recipe);
    }
}
