/*
 * Moves the entity along a hop toward a target. After getTargetDelay it samples the target's
 * position plus endOffset, with the offset's x mirrored by the entity's last faced direction.
 * After startDelay it moves over duration seconds: x lerps from the start to that end point, and y
 * rises to jumpHeight at the halfway mark and falls back. The end point is sampled once more when
 * progress passes 0.5.
 */
using UnityEngine;

namespace EntityManager
{
    public class Charge : CustomMove
    {
        public float getTargetDelay;
        public float startDelay;
        public Vector2 endOffset;
        public float duration;
        public float jumpHeight;

        Entity me;
        Entity target;

        Vector3 startPos;
        Vector3 endPos;

        float getPosDelay;
        float delay;
        bool gotTargetPos;
        bool reevalutedPos;
        float timer;

        public override void StartMove(Entity me, Entity target)
        {
            this.me = me;
            this.target = target;
            this.startPos = transform.position;
            gotTargetPos = false;
            reevalutedPos = false;
            getPosDelay = Time.time + getTargetDelay;
            delay = Time.time + startDelay;
            timer = 0;
            // Velocity is cleared so that only the position writes in DoMove move the entity
            // during the hop.
            me.Velocity = new Vector2(0, 0);
        }

        public override void DoMove()
        {
            if (!gotTargetPos && Time.time > getPosDelay)
            {
                // The offset x is multiplied by the facing: endOffset (2, 1) with facing -1 gives
                // (-2, 1) added to the target position.
                endPos = target.transform.position + (Vector3)(new Vector2((float)me.LastFacedDirection, 1) * endOffset);
                gotTargetPos = true;
            }
            if (gotTargetPos && Time.time > delay && timer < 1)
            {
                // timer is normalized progress from 0 to 1. With duration 0.5 it grows by about 2
                // per second.
                timer += Time.deltaTime / duration;
                if (!reevalutedPos && timer > 0.5f)
                {
                    endPos = target.transform.position + (Vector3)(new Vector2((float)me.LastFacedDirection, 1) * endOffset);
                    reevalutedPos = true;
                }
                // Mathf.Lerp clamps its t value, so a timer slightly over 1 still yields endPos.x
                // before the clamp below.
                float x = Mathf.Lerp(startPos.x, endPos.x, timer);
                if (timer > 1)
                {
                    timer = 1;
                }
                // PingPong(timer, 0.5) rises from 0 to 0.5 and back, and doubling it gives 0 to 1
                // to 0. At timer 0.75 the height is half of jumpHeight.
                float pingpong = Mathf.PingPong(timer, 0.5f);
                float y = startPos.y + Mathf.Lerp(0, jumpHeight, pingpong * 2f);
                transform.position = new Vector3(x, y, startPos.z);
            }
        }
    }
}
