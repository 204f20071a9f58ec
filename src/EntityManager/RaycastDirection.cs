/*
 * Four raycast directions, up, down, left and right, one value each.
 */
namespace EntityManager
{
    public enum RaycastDirection
    {
        Up,
        Down,
        Left,
        Right
    }
}
