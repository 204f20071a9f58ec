namespace RiseUtils
{
    /// <summary>
    /// Receives the entity picked in the entity selection window.
    /// </summary>
    public interface IEntitySelectCaller
    {
        void Select(EntityManager.EntityData entity);
    }
}
