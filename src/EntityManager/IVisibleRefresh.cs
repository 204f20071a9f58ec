namespace EntityManager
{
    /// <summary>
    /// Components refreshed by Entity each frame while the entity is on screen.
    /// </summary>
    public interface IVisibleRefresh
    {
        void Refresh();
    }
}
