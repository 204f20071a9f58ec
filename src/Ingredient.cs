/*
 * Displays one recipe ingredient's icon and required quantity, and hides itself when given a null
 * item. The quantity is coloured with normalColor or withoutColor depending on whether the craft
 * menu reports that amount as held.
 */
using UnityEngine;
using UnityEngine.UI;

public class Ingredient : MonoBehaviour {

    public Image icon;
    public TMPro.TextMeshProUGUI quantity;
    ItemDescriptionCaller caller;

    public Color normalColor = Color.white;
    public Color withoutColor = Color.white;

	void Start () {
        caller = GetComponent<ItemDescriptionCaller>();
        // The caller component is optional; SetItem checks for it again before assigning the
        // tooltip item.
        if(caller){
            caller.showIngredients = true;
        }
	}

    public void SetItem(Item item, int quantity){
        if(item == null){
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        if(caller){
            caller.item = item;
        }
        icon.sprite = item.inventoryIcon;
        this.quantity.text = quantity.ToString();

        if(MenuManager.Instance.craft.HaveQuantity(item, quantity)){
            this.quantity.color = normalColor;
        }else{
            this.quantity.color = withoutColor;
        }
    }
}
