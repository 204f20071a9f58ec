/*
 * Base for components that run a custom reaction to damage, given the entity and hit power.
 */
using UnityEngine;

namespace EntityManager
{
    public abstract class CustomActionEvent : MonoBehaviour
    {
        public abstract void CustomAction(int damage, Entity entity, HitPower hitpower);
    }

}
