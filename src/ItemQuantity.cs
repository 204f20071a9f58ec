/// <summary>
/// An item with an amount: a recipe ingredient, a container slot or a rolled drop. A class, so
/// slots can be left null and windows can change the amount in place.
/// </summary>
[System.Serializable]
public class ItemQuantity {
    public Item item;
    public int quantity;

    public ItemQuantity(Item item, int quantity) {
        this.item = item;
        this.quantity = quantity;
    }
}
