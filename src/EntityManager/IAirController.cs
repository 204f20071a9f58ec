namespace EntityManager
{
    /// <summary>
    /// Controller for jumps and airborne movement; Entity asks it each frame whether a jump is wanted.
    /// </summary>
    public interface IAirController
    {
        bool WantsJump { get; }
        void Jump();
        bool JumpButtonHeld { get; set; }
    }
}
