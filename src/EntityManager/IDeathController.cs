/*
 * Contract for anything that can be told to die through Die.
 */
namespace EntityManager
{
    public interface IDeathController
    {
        void Die();
    }
}
