namespace EntityManager
{
    /// <summary>
    /// Hands either take over movement (restrictive) or act alongside the active controller (free).
    /// </summary>
    public interface IHandsController
    {
        bool WantsRestritiveMovement { get; }
        void DoRestritiveMovement();
        bool WantsFreeMovement { get; }
        void DoFreeMovement();
    }
}
