/*
 * Base for scripted moves: StartMove prepares the move against a target, and DoMove advances it
 * one step.
 */
using UnityEngine;

namespace EntityManager
{
    public abstract class CustomMove : MonoBehaviour
    {
        public abstract void StartMove(Entity me, Entity target);
        public abstract void DoMove();
    }
}
