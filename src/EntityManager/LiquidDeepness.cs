namespace EntityManager
{
    /// <summary>
    /// Highest body probe that is in liquid; Chest (2) and above count as swimming.
    /// </summary>
    public enum LiquidDeepness
    {
        None,
        Feet,
        Chest,
        Head,
        AboveHead
    }
}
