namespace EntityManager
{
    /// <summary>
    /// Decides whether a hit that EntityInfo accepted makes the entity react, and plays the reaction.
    /// </summary>
    public interface IDamageController
    {
        bool WantsHurt(DamageInfo info);
        void Hurt(DamageInfo info);
    }
}
