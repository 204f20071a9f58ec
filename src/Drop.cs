using UnityEngine;

/// <summary>
/// One entry of what a broken item or a dead entity leaves behind: the item, the amount range
/// and the chance (0 to 1) that anything drops at all.
/// </summary>
[System.Serializable]
public class Drop {
    public Item item;
    public int min = 1;
    public int max = 1;
    public float chance = 1f;

    /// <summary>
    /// Rolls the drop. A failed roll still returns the item, with quantity 0; min and max are both
    /// reachable, and a max below min gives min.
    /// </summary>
    public ItemQuantity GenerateDrop() {
        if (Random.value < chance) {
            return new ItemQuantity(item, Random.Range(min, Mathf.Max(min, max) + 1));
        }
        return new ItemQuantity(item, 0);
    }
}
