namespace EntityManager
{
    /// <summary>
    /// Marks the controller that moves the entity on the ground; Entity starts on it and returns to
    /// it when grounded.
    /// </summary>
    public interface IGroundController
    {
    }
}
