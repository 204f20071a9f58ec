/*
 * Base for four-legged Spine bridges that mirror both the skeleton and its local x offset with the
 * facing direction. Start records the starting local x, and Refresh negates it when flipped.
 * Subclasses overriding Start need base.Start(), or the offset stays 0.
 */
using UnityEngine;

namespace EntityManager
{
    public abstract class SpineQuadruped : SpineBridge
    {
        private float localX;
        protected virtual void Start()
        {
            localX = transform.localPosition.x;
        }

        public virtual void Refresh()
        {
            if ((entity.invertedDirection) ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0)
            {
                skeleton.skeleton.FlipX = true;
                // The two-argument Vector3 sets local z to 0.
                transform.localPosition = new Vector3(localX * -1f, transform.localPosition.y);
            }
            else
            {
                skeleton.skeleton.FlipX = false;
                transform.localPosition = new Vector3(localX, transform.localPosition.y);
            }
        }
    }
}
