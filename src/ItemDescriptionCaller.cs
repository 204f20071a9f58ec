using UnityEngine;

/// <summary>
/// Marks a UI object whose item ItemDescription shows when the pointer rests on it.
/// </summary>
public class ItemDescriptionCaller : MonoBehaviour
{
    public Item item;
    public bool showIngredients;
}
