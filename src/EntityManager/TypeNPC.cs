namespace EntityManager
{
    /// <summary>
    /// Mob is any entity that is not an NPC; normal NPCs carry NPCData, special NPCs a skin.
    /// </summary>
    public enum TypeNPC
    {
        Mob,
        NormalNPC,
        SpecialNPC
    }
}
