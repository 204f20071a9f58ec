[System.Serializable]
public struct ItemIdQuantity {
	public int id;
	public int quantity;

	public ItemIdQuantity(int id, int quantity) {
		this.id = id;
		this.quantity = quantity;
	}
}
