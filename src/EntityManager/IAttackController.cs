namespace EntityManager
{
    /// <summary>
    /// Marks an attack controller; while it is active Entity.IsAttacking is true.
    /// </summary>
    public interface IAttackController
    {
    }
}
