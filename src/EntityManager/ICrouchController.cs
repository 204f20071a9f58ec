/*
 * Contract for something reporting whether it wants to crouch, and crouching.
 */
namespace EntityManager
{
    public interface ICrouchController
    {
        bool WantsCrouch { get; }
        void Crouch();
    }
}
