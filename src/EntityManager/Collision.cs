/*
 * Resolves collisions for an Entity with four lists of EntityRaycast probes: head, feet, right and
 * left. Init binds every probe to the entity, and the query methods need this first. DoCollisions
 * casts the probes for one direction, picks one hit, stops velocity toward it and translates the
 * entity so that the probe's end lands on the hit point. The downward case also handles
 * passthrough layers and sets Grounded. Crouch and Uncrouch shorten or restore the side and head
 * probes, FlipColliders mirrors every probe, and RemoveFromInsideTerrain searches the region grid
 * in growing square rings for a free cell.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace EntityManager
{
    [RequireComponent(typeof(Entity))]
    public class Collision : MonoBehaviour
    {
        /// <summary>
        /// Init copies this into each feet probe's verticalMinLength, so changing it afterwards has
        /// no effect until Init runs again.
        /// </summary>
        public float verticalMinFeetLength = 0.42f;
        [SerializeField]
        List<EntityRaycast> headColliders = new List<EntityRaycast>();
        [SerializeField]
        List<EntityRaycast> feetColliders = new List<EntityRaycast>();
        [SerializeField]
        List<EntityRaycast> rightColliders = new List<EntityRaycast>();
        [SerializeField]
        List<EntityRaycast> leftColliders = new List<EntityRaycast>();
        public LayerMask collisionLayers;
        public LayerMask passthroughLayers;
        /// <summary>
        /// Down checks include these layers only while downPassthroughActive is false.
        /// </summary>
        public LayerMask downPassthroughLayers;
        /// <summary>
        /// Extra ray length passed to the feet raycasts in DownTheHill.
        /// </summary>
        public float downTheHill;

        bool crouched = false;
        public bool Crouched
        {
            get
            {
                return crouched;
            }
        }

        public List<EntityRaycast> HeadColliders
        {
            get
            {
                return headColliders;
            }

            set
            {
                headColliders = value;
            }
        }

        public List<EntityRaycast> FeetColliders
        {
            get
            {
                return feetColliders;
            }

            set
            {
                feetColliders = value;
            }
        }

        public List<EntityRaycast> RightColliders
        {
            get
            {
                return rightColliders;
            }

            set
            {
                rightColliders = value;
            }
        }

        public List<EntityRaycast> LeftColliders
        {
            get
            {
                return leftColliders;
            }

            set
            {
                leftColliders = value;
            }
        }

        Entity entity;
        public Entity Entity
        {
            get
            {
                return entity;
            }

            set
            {
                entity = value;
            }
        }

        /// <summary>
        /// Only probes already in the lists get the entity. Probes added later, or lists assigned
        /// through the setters, are not bound.
        /// </summary>
        public void Init(Entity entity)
        {
            this.entity = entity;
            for(int i = 0; i < HeadColliders.Count; i++)
            {
                HeadColliders[i].Entity = entity;
            }
            for (int i = 0; i < FeetColliders.Count; i++)
            {
                FeetColliders[i].Entity = entity;
                FeetColliders[i].verticalMinLength = verticalMinFeetLength;
            }
            for (int i = 0; i < LeftColliders.Count; i++)
            {
                LeftColliders[i].Entity = entity;
            }
            for (int i = 0; i < RightColliders.Count; i++)
            {
                RightColliders[i].Entity = entity;
            }
        }

        bool grounded;
        public bool Grounded
        {
            get
            {
                return grounded;
            }

            private set
            {
                grounded = value;
            }
        }

        /// <summary>
        /// Scales the end y of the side and head probes by 0.65, for example 1.0 to 0.65. Uncrouch
        /// multiplies by 1/0.65 to restore about 1.0. The crouched flag stops repeated calls from
        /// shrinking the probes twice. Feet probes are left unchanged.
        /// </summary>
        public void Crouch()
        {
            if (!crouched)
            {
                for (int i = 0; i < LeftColliders.Count; i++)
                {
                    LeftColliders[i].End =
                        new Vector2(LeftColliders[i].End.x, LeftColliders[i].End.y * 0.65f);
                }
                for (int i = 0; i < RightColliders.Count; i++)
                {
                    RightColliders[i].End =
                        new Vector2(RightColliders[i].End.x, RightColliders[i].End.y * 0.65f);
                }
                for (int i = 0; i < HeadColliders.Count; i++)
                {
                    HeadColliders[i].End =
                        new Vector2(HeadColliders[i].End.x, HeadColliders[i].End.y * 0.65f);
                }
                crouched = true;
                this.Entity.OnCrouchChange(crouched);
            }
        }

        public void Uncrouch()
        {
            if (crouched)
            {
                for (int i = 0; i < LeftColliders.Count; i++)
                {
                    LeftColliders[i].End =
                        new Vector2(LeftColliders[i].End.x, LeftColliders[i].End.y * (1 / 0.65f));
                }
                for (int i = 0; i < RightColliders.Count; i++)
                {
                    RightColliders[i].End =
                        new Vector2(RightColliders[i].End.x, RightColliders[i].End.y * (1 / 0.65f));
                }
                for (int i = 0; i < HeadColliders.Count; i++)
                {
                    HeadColliders[i].End =
                        new Vector2(HeadColliders[i].End.x, HeadColliders[i].End.y * (1 / 0.65f));
                }
                crouched = false;
                this.Entity.OnCrouchChange(crouched);
            }
        }

        /// <summary>
        /// Negates the end x of every probe and toggles the Direction of the side probes. It then
        /// swaps the left and right lists, so LeftColliders again holds the probes that now point
        /// left.
        /// </summary>
        public void FlipColliders()
        {
            for (int i = 0; i < LeftColliders.Count; i++)
            {
                EntityRaycast collider = LeftColliders[i];
                collider.Direction =
                    collider.Direction == RaycastDirection.Left ? RaycastDirection.Right : RaycastDirection.Left;
                collider.End =
                    new Vector2(collider.End.x * -1, collider.End.y);
            }
            for (int i = 0; i < RightColliders.Count; i++)
            {
                EntityRaycast collider = RightColliders[i];
                collider.Direction =
                    collider.Direction == RaycastDirection.Left ? RaycastDirection.Right : RaycastDirection.Left;
                collider.End =
                    new Vector2(collider.End.x * -1, collider.End.y);
            }
            for (int i = 0; i < HeadColliders.Count; i++)
            {
                EntityRaycast collider = HeadColliders[i];
                collider.End =
                    new Vector2(collider.End.x * -1, collider.End.y);
            }
            for (int i = 0; i < FeetColliders.Count; i++)
            {
                EntityRaycast collider = FeetColliders[i];
                collider.End =
                    new Vector2(collider.End.x * -1, collider.End.y);
            }

            List<EntityRaycast> helper = LeftColliders;
            LeftColliders = RightColliders;
            RightColliders = helper;
        }

        public bool DoCollisions(RaycastDirection direction,
            bool downPassthroughActive = false, bool includeStep = true, bool recheckUp = false)
        {
            EntityRaycast col = null;
            bool raycastFound = false;
            if (direction == RaycastDirection.Right || direction == RaycastDirection.Left)
            {
                // Index 0 of each side list is the step probe (DoStepCollision uses it), and
                // includeStep false skips it.
                int i = includeStep ? 0 : 1;
                for(; i < (direction == RaycastDirection.Right ? rightColliders.Count : leftColliders.Count); i++)
                {
                    EntityRaycast collider = direction == RaycastDirection.Right ? rightColliders[i] : leftColliders[i];
                    if(collider.Raycast(collisionLayers.value))
                    {
                        // Among the probes that hit, the one whose hit point is horizontally
                        // farthest from the entity's position is kept.
                        if (!raycastFound)
                        {
                            raycastFound = true;
                            col = collider;
                        }
                        else if
                        (Mathf.Abs(collider.lastHit.point.x - this.transform.position.x)
                            > Mathf.Abs(col.lastHit.point.x - this.transform.position.x))
                        {
                            col = collider;
                        }
                    }
                }
                if (raycastFound)
                {
                    // Velocity is cleared only when it points into the wall, so moving away keeps
                    // its speed.
                    if ((direction == RaycastDirection.Right && entity.Velocity.x > 0) 
                        || (direction == RaycastDirection.Left && entity.Velocity.x < 0))
                    {
                        entity.SetVelocityX(0);
                    }
                    // Pulls the probe end back onto the hit: with WorldEnd.x 5.3 and the hit at
                    // 5.0, the entity moves by -0.3.
                    entity.Translate(col.lastHit.point.x - col.WorldEnd.x, 0f, false);
                    return true;
                }
            }
            else if (direction == RaycastDirection.Down)
            {
                // Grounded is reset at the start of every down check and stays false when no probe
                // qualifies.
                Grounded = false;
                for (int i = 0; i < feetColliders.Count; i++)
                {
                    EntityRaycast collider = feetColliders[i];
                    // With downPassthroughActive set, downPassthroughLayers is left out of the
                    // mask, so the entity does not land on those layers.
                    if (collider.RaycastAll(collisionLayers.value | (downPassthroughActive ? passthroughLayers.value : (passthroughLayers.value | downPassthroughLayers.value))))
                    {
                        collider.lastHits.OrderByDescending(r => r.point.y);
                        int j = 0;
                        bool foundHit = false;
                        // Walks the hits from index 0 until one qualifies. A hit on any layer
                        // other than "Down Passthrough" qualifies at once.
                        do
                        {
                            collider.lastHit = collider.lastHits[j];
                            if (collider.lastHit.collider.gameObject.layer == LayerMask.NameToLayer("Down Passthrough"))
                            {
                                // For an unrotated platform, the grid row just below the hit
                                // becomes a height: row 20 gives 20*0.5+0.45 = 10.45. The hit
                                // counts only if last frame's y was at or above that height.
                                if (collider.lastHit.collider.transform.localEulerAngles == Vector3.zero)
                                {
                                    float planetHeight =
                                        Region.Instance.GetPlanetPosition(new Vector2(collider.lastHit.point.x,
                                            collider.lastHit.point.y - 0.1f)).y * 0.5f + 0.45f;

                                    if (entity.lastFramePosition.y >= planetHeight)
                                    {
                                        foundHit = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    //Cheap way to check if the platform is actually under your feet - should work for most cases
                                    if (collider.lastHit.collider.OverlapPoint(new Vector2(collider.WorldEnd.x, collider.PositionWorldEnd(entity.lastFramePosition).y)))
                                    {
                                        foundHit = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foundHit = true;
                                break;
                            }

                            j++;
                        } while (j < collider.lastHits.Length);
                        if (foundHit)
                        {
                            // Among feet probes with a qualifying hit, the highest hit point wins.
                            if (!raycastFound)
                            {
                                raycastFound = true;
                                col = collider;
                            }
                            else if (collider.lastHit.point.y > col.lastHit.point.y)
                            {
                                col = collider;
                            }
                        }
                    }
                 }

                if (raycastFound)
                {
                    Grounded = true;
                    // FallDamage runs before SetVelocityY(0), while the velocity still holds the
                    // landing speed.
                    entity.FallDamage();
                    entity.SetVelocityY(0);
                    entity.Translate(0f, col.lastHit.point.y - col.WorldEnd.y, false);
                    // If the snap leaves y within skinSize of last frame's y, y is put back to
                    // last frame's value, so tiny corrections do not move the entity.
                    if (Mathf.Abs(transform.position.y - entity.lastFramePosition.y) < entity.skinSize)
                    {
                        transform.position =
                            new Vector3(transform.position.x, entity.lastFramePosition.y, transform.position.z);
                    }
                    // After landing, if any head probe hits, the entire position reverts to last
                    // frame's.
                    if (recheckUp)
                    {
                        for (int i = 0; i < headColliders.Count; i++)
                        {
                            if (headColliders[i].Raycast(collisionLayers.value))
                            {
                                transform.position = entity.lastFramePosition;
                            }
                        }
                    }
                    return true;
                }
            }
            else if (direction == RaycastDirection.Up)
            {
                for (int i = 0; i < headColliders.Count; i++)
                {
                    EntityRaycast collider = headColliders[i];
                    if (collider.Raycast(collisionLayers.value))
                    {
                        if (!raycastFound)
                        {
                            raycastFound = true;
                            col = collider;
                        }
                        else if (Mathf.Abs(collider.lastHit.point.y - transform.position.y) > Mathf.Abs(col.lastHit.point.y - transform.position.y))
                        {
                            col = collider;
                        }
                    }
                }
                if (raycastFound)
                {
                    // Only upward velocity is stopped. A falling entity keeps its speed.
                    if (entity.Velocity.y > 0)
                    {
                        entity.SetVelocityY(0);
                    }
                    entity.Translate(0f, col.lastHit.point.y - col.WorldEnd.y, false);
                    return true;
                }
            }
            // Reached when nothing was hit, or when the direction is none of the four handled.
            return false;
        }

        public void RemoveFromInsideTerrain()
        {
            // Samples the cell half a unit above the position.
            Vector2i currentCoord =
                Region.Instance.GetPlanetPosition(new Vector2(transform.position.x, transform.position.y + 0.5f));
            BlockID currentBlock = Region.Instance.GetBlock(currentCoord);
            bool blockIsBuilding = Region.Instance.GetBuilding(currentCoord.x, currentCoord.y);
            // Acts only when that cell is a solid block that is neither a building nor a platform.
            if ((currentBlock != BlockID.None)
                && !(blockIsBuilding || ItemDatabase.Instance.GetItem<Block>((int)currentBlock).platform))
            {
                int x = 1;
                int y = 1;
                Vector2i currentPlanetPos =
                    Region.Instance.GetPlanetPosition(transform.position);

                int horiz = 0;
                int vert = 1;
                // Each pass checks the perimeter of a square of half-size x (= y) around the cell:
                // the top row left to right, the right column downward, the bottom row right to
                // left, then the left column upward. The square then grows by one. After 1000
                // rings without a free cell, the position is left unchanged.
                for (int i = 1000; i > 0; i--)
                {
                    vert = y;

                    horiz = -x;
                    for (; horiz < x; horiz++)
                    {
                        if (CheckAvailable(currentPlanetPos, horiz, vert))
                        {
                            transform.position =
                                Region.Instance.GetWorldCoordinates(currentPlanetPos.x + horiz, currentPlanetPos.y + vert);
                            return;
                        }
                    }

                    horiz = x;
                    vert = y;
                    for (; vert > -y; vert--)
                    {
                        if (CheckAvailable(currentPlanetPos, horiz, vert))
                        {
                            transform.position =
                                Region.Instance.GetWorldCoordinates(currentPlanetPos.x + horiz, currentPlanetPos.y + vert);
                            return;
                        }
                    }

                    vert = -y;

                    horiz = x;
                    for (; horiz > -x; horiz--)
                    {
                        if (CheckAvailable(currentPlanetPos, horiz, vert))
                        {
                            transform.position =
                                Region.Instance.GetWorldCoordinates(currentPlanetPos.x + horiz, currentPlanetPos.y + vert);
                            return;
                        }
                    }

                    horiz = -x;
                    vert = -y;
                    for (; vert < y; vert++)
                    {
                        if (CheckAvailable(currentPlanetPos, horiz, vert))
                        {
                            transform.position =
                                Region.Instance.GetWorldCoordinates(currentPlanetPos.x + horiz, currentPlanetPos.y + vert);
                            return;
                        }
                    }
                    x += 1;
                    y += 1;
                }
            }
        }

        /// <summary>
        /// Cells within 80 of either region edge are never free. With width 1000, x must be between
        /// 80 and 920. Buildings, empty cells and platform blocks count as free, and any other
        /// block does not.
        /// </summary>
        bool CheckAvailable(Vector2i planetCoord, int x, int y)
        {
            bool blockIsBuilding = false;
            if (planetCoord.x + x < 80
                || planetCoord.x + x > Region.Instance.width - 80)
            {
                return false;
            }
            blockIsBuilding = Region.Instance.GetBuilding(planetCoord.x + x, planetCoord.y + y);
            if (blockIsBuilding)
            {
                return true;
            }
            bool blockIsPlatform = false;
            BlockID block = Region.Instance.GetBlock(planetCoord.x + x, planetCoord.y + y);
            if (block != BlockID.None)
            {
                blockIsPlatform = ItemDatabase.Instance.GetItem<Block>((int)block).platform;
            }
            if (block == BlockID.None || blockIsPlatform)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same probes and masks as DoCollisions but only reports a hit, without moving
        /// the entity. It includes the step probe and skips the per-hit checks for "Down
        /// Passthrough".
        /// </summary>
        public bool IsColliding(RaycastDirection direction, bool downPassthroughActive = false)
        {
            if (direction == RaycastDirection.Right || direction == RaycastDirection.Left)
            {
                int i = 0;
                for(; i < (direction == RaycastDirection.Right ? rightColliders.Count : leftColliders.Count); i++)
                {
                    EntityRaycast collider =
                        direction == RaycastDirection.Right ? rightColliders[i] : leftColliders[i];
                    if (collider.Raycast(collisionLayers.value))
                    {
                        return true;
                    }
                }
            }
            if (direction == RaycastDirection.Down)
            {
                for (int i = 0; i < feetColliders.Count; i++)
                {
                    if (feetColliders[i].Raycast(collisionLayers.value | (downPassthroughActive ? passthroughLayers.value : (passthroughLayers.value | downPassthroughLayers.value))))
                    {
                        return true;
                    }
                }
            }
            if (direction == RaycastDirection.Up)
            {
                for (int i = 0; i < headColliders.Count; i++)
                {
                    if (headColliders[i].Raycast(collisionLayers.value))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses only probe 0 of the side list, so that list must not be empty.
        /// </summary>
        public void DoStepCollision(RaycastDirection direction)
        {
            if (direction == RaycastDirection.Left || direction == RaycastDirection.Right)
            {
                EntityRaycast step = 
                    direction == RaycastDirection.Right ? rightColliders[0] : leftColliders[0];
                if (step.Raycast(collisionLayers.value))
                {
                    entity.SetVelocityX(0);
                    entity.Translate(step.lastHit.point.x - step.WorldEnd.x, 0f, false);
                }
            }
        }

        /// <summary>
        /// Casts the feet probes with the extra length downTheHill. It accepts flat ground at or
        /// below the probe end, or slopes whose normal lies between 130 and 140 degrees from
        /// straight down. The first rejected hit abandons the whole check.
        /// </summary>
        public void DownTheHill(bool downPassthroughActive = false)
        {
            EntityRaycast col = null;
            bool raycastFound = false;
            for (int i = 0; i < feetColliders.Count; i++)
            {
                EntityRaycast collider = feetColliders[i];
                if (collider.Raycast(collisionLayers.value
                    | (downPassthroughActive ? passthroughLayers.value : (passthroughLayers.value | downPassthroughLayers.value)), downTheHill))
                {
                    //Only check for ground that is flat or sloped at about 45 degrees
                    float angle = Vector3.Angle(collider.lastHit.normal, Vector3.down);
                    if (collider.lastHit.normal == Vector2.up)
                    {
                        //ignore if ground is actually above my character
                        if (collider.lastHit.point.y > collider.WorldEnd.y)
                        {
                            return;
                        }
                    }
                    else if(!(angle >= 130 && angle <= 140))
                    {
                        //ignore any other slope
                        return;
                    }
                    // Among the accepted hits, the highest hit point is kept.
                    if (!raycastFound)
                    {
                        raycastFound = true;
                        col = collider;
                    }
                    else if (collider.lastHit.point.y > col.lastHit.point.y)
                    {
                        col = collider;
                    }
                }
            }

            //dont snap if the angle is straight up, otherwise it can clip with observed behaviour
            if (raycastFound && col.lastHit.normal != Vector2.up)
            {
                // Grounded is set only when a snap happens. This method never clears it.
                Grounded = true;
                entity.FallDamage();
                entity.SetVelocityY(0);
                entity.Translate(0f, col.lastHit.point.y - col.WorldEnd.y, false);
            }
        }
    }
}
