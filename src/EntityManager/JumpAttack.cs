using UnityEngine;

namespace EntityManager
{
    public class JumpAttack : CustomMove
    {
        public float getTargetDelay;
        public float startDelay;
        public Vector2 endOffset;
        public float duration;
        public float jumpHeight;
        public bool checkRoom;

        Entity me;
        Entity target;

        Vector3 startPos;
        Vector3 endPos;

        float getPosDelay;
        float delay;
        bool gotTargetPos;
        bool reevalutedPos;
        float timer;

        // This stores the edges of the room the boss is currently in
        Vector2 roomExtremities;
        bool initialized = false;

        //Find room boundaries and store them in roomExtremities, horizontally only
        public override void StartMove(Entity me, Entity target)
        {
            // The room bounds are computed once per component; later calls reuse them even if the
            // boss has since moved.
            if (!initialized)
            {
                if (checkRoom)
                {
                    roomExtremities = GetRoomExtremities();
                }
                // We only have to get the extremities once, 
                // X is the leftmost coordinate, Y is the rightmost coordinate
                initialized = true;
            }

            this.me = me;
            this.target = target;
            this.startPos = transform.position;
            gotTargetPos = false;
            reevalutedPos = false;
            getPosDelay = Time.time + getTargetDelay;
            delay = Time.time + startDelay;
            timer = 0;
            me.Velocity = new Vector2(0, 0);
        }
        
        /*
            We need to modify the endPos before doing the lerp to make sure the boss doesn't jump into a wall
        */
        public override void DoMove()
        {
            if (!gotTargetPos && Time.time > getPosDelay)
            {
                endPos = 
                    target.transform.position + (Vector3)(new Vector2((float)me.LastFacedDirection, 1) * endOffset);
                gotTargetPos = true;
            }
            if (gotTargetPos && Time.time > delay && timer < 1)
            {
                timer += Time.deltaTime / duration;
                // Unlike Charge, the target is sampled again at 70% of the move.
                if (!reevalutedPos && timer > 0.7f)
                {
                    endPos =
                        target.transform.position + (Vector3)(new Vector2((float)me.LastFacedDirection, 1) * endOffset);
                    reevalutedPos = true;
                }

                // The end x is clamped 2 units inside the room walls on every frame, including
                // after the second sampling.
                if (checkRoom)
                {
                    if (endPos.x < roomExtremities.x + 2)
                    {
                        endPos.x = roomExtremities.x + 2; // +2 to prevent corruption at the sides of the region
                    } else if (endPos.x > roomExtremities.y - 2)
                    {
                        endPos.x = roomExtremities.y - 2;
                    }
                }

                float x = Mathf.Lerp(startPos.x, endPos.x, timer);
                if (timer > 1)
                {
                    timer = 1;
                }
                float pingpong = Mathf.PingPong(timer, 0.5f);
                float y = startPos.y + Mathf.Lerp(0, jumpHeight, pingpong * 2f);
                

                transform.position = new Vector3(x, y, startPos.z);
            }
        }

        //This assumes that rooms have two walls horizontally and that these walls are "touching" the deepstore
        //In other words, it's a room between two blocks 
        private Vector2 GetRoomExtremities()
        {
            // Block coordinates are turned into world units with a factor of 0.5, so each block is
            // half a unit wide.
            Vector2 result;   // x is leftmost coordinate, y is rightmost coordinate, vertical component not used
            Vector2i coordinates, rightCoordinates;
            coordinates = rightCoordinates = Region.Instance.GetPlanetPosition(transform.position);
            coordinates.x--;
            rightCoordinates.x++; // Get left and right coordinate immediately instead of translating

            // shift left until we meet a wall
            while (Region.Instance.GetBlock(coordinates) == BlockID.None
                || Region.Instance.GetBuilding(coordinates.x, coordinates.y))
            {
                coordinates.x--;
            }
            result.x = coordinates.x * 0.5f;

            // shift right until we meet a wall
            while (Region.Instance.GetBlock(rightCoordinates) == BlockID.None
                || Region.Instance.GetBuilding(rightCoordinates.x, rightCoordinates.y))
            {
                rightCoordinates.x++;
            }
            result.y = rightCoordinates.x * 0.5f;

            return result;
        }
    }
}
