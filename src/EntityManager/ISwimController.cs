namespace EntityManager
{
    /// <summary>
    /// Controller for movement in liquids; a deepness of Chest or more counts as swimming.
    /// </summary>
    public interface ISwimController
    {
        LiquidDeepness GetDeepness();
        LiquidID GetMouthLiquid();
        float Acceleration { get; }
        float MaxSpeed { get; }
        bool WantsSwimStroke { get; }
        void SwimStroke();
        bool SwimStrokeInCooldown { get; }
    }
}
