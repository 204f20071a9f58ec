/*
 * Supplies an entity's gravity value according to gravityType: the physics engine's vertical
 * gravity, the current region's gravity, or the inspector value for any other type. Init stores
 * the entity for subclasses, and both members are virtual.
 */
using UnityEngine;

namespace EntityManager
{
    public class Gravity : MonoBehaviour
	{
        public GravityType gravityType;
        public float gravity;
        protected Entity entity;

        public virtual float Value
        {
            get
            {
                switch (gravityType)
                {
                    case GravityType.FromPhysics:
                        return Physics.gravity.y;
                    case GravityType.FromPlanet:
                        return Region.Instance.gravity;
                    default:
                        return gravity;
                }
            }
        }

        public virtual void Init(Entity entity)
        {
            this.entity = entity;
        }
    }
}
