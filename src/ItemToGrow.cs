/// <summary>
/// A stage a growing item can turn into; biomeRestriction None means any biome.
/// </summary>
[System.Serializable]
public class ItemToGrow {
    public Misc misc;
    public BiomeID biomeRestriction;
}
