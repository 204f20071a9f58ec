/*
 * A clickable cell that holds one Recipe: assigning a recipe moves it under the cell, and a click
 * plays a sound and selects the recipe in the craft window.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CraftSlot : MonoBehaviour, IPointerClickHandler
{
    private Recipe recipe;
    public Recipe Recipe
    {
        get { return recipe; }
        set
        {
            // Remove is called only when the recipe is cleared, not when it is replaced by
            // another.
            if (recipe && value == null)
                recipe.Remove();
            recipe = value;
            if (recipe)
                recipe.transform.SetParent(transform, false);
        }
    }

    public Image image;

    public void CheckCraftable()
    {
        if (recipe)
        {
            recipe.CheckCraftable();
        }

        // Missing or uncraftable recipes dim the cell to 40% opacity.
        if (recipe && recipe.Craftable)
            image.color = new Color(1, 1, 1, 1);
        else
            image.color = new Color(1, 1, 1, .40f);
    }

    void Start()
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.Instance.Click();

        if (recipe)
            MenuManager.Instance.craft.SelectRecipe(recipe);
    }

}
