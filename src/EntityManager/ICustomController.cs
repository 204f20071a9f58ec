namespace EntityManager
{
    /// <summary>
    /// A one-off action controller (backstep, sit, graze...). Those that can stop other movement are
    /// tried before the active controller's WantsControl.
    /// </summary>
    public interface ICustomController
    {
        bool CanStopOtherMovement { get; }
        bool WantsAction { get; }
        void Action();
    }
}
