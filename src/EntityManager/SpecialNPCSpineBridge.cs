/*
 * Drives an NPC's Spine skeleton from entity events. Each animation-state change picks a base
 * animation on track 0 from the current skin and weapon handle, while one-shot actions play on
 * track 1, the swim loop on track 3 and a hit flash on track 4. Spine footstep, jump and fall
 * events play a surface sound chosen by probing the blocks under the NPC. For spear and bow
 * handles, a per-frame bone hook bends the arms and chest toward the target captured when an
 * attack starts. The state field written by AnimationStateChanged, plus the rotationTimer reset by
 * the attack and action paths, are what that hook reads each frame.
 */
using System.Collections;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// Implements IVisibleRefresh through Refresh and registers itself with the entity in Start, so
    /// the entity can reset the pose and facing on demand.
    /// </summary>
    public class SpecialNPCSpineBridge : SpineBridge, IVisibleRefresh
    {
        /// <summary>
        /// Optional; when assigned in the inspector, its BackStep event is routed to OnBackStep,
        /// which cuts the track 1 action.
        /// </summary>
        public BackStepController backstep;

        /// <summary>
        /// Selects which of the two skin names the Skin setter hands to the skeleton.
        /// </summary>
        public enum SkinType
        {
            Normal,
            Weapon
        }

        /// <summary>
        /// Skin names passed as-is to Skeleton.SetSkin; each must exist in the skeleton data for
        /// the matching SkinType.
        /// </summary>
        public string normalSkin;
        public string weaponSkin;

        /// <summary>
        /// Chooses the animation name suffix used while the Weapon skin is active. Start also reads
        /// it once: only Spear and Bow get the bone lookups and the per-frame hook, and only Spear
        /// actually aims.
        /// </summary>
        public WeaponHandle weaponType;
        /// <summary>
        /// Optional; when set, entering Attack plays the current mob attack's animation on track 0,
        /// and when null the Attack state leaves track 0 as it was.
        /// </summary>
        public MobAttackController attackController;

        /// <summary>
        /// Bones below are looked up only for Spear and Bow handles and stay null for every other
        /// weapon type.
        /// </summary>
        Bone arms;
        Bone leftArm;
        Bone rightArm;

        Bone chest1;
        Bone chest2;
        Bone chest3;

        /// <summary>
        /// Rotations captured once in Start, one frame after the object starts. The per-frame hook
        /// uses them as the base pose while jumping, airborne or falling, so aiming there is
        /// measured from a fixed pose instead of the airborne animation.
        /// </summary>
        float defaultArmRotation;
        float defaultChest1Rotation;
        float defaultChest2Rotation;
        float defaultChest3Rotation;

        /// <summary>
        /// Rotations the playing animations produced this frame, read in the hook before code
        /// overwrites the bones; they are the base that aim offsets are added to and the target the
        /// ease-back lerps toward.
        /// </summary>
        float animRightArmRotation;
        float animLeftArmRotation;
        float animChest1Rotation;
        float animChest2Rotation;
        float animChest3Rotation;
        /// <summary>
        /// Rotations last written to the bones by the hook. They persist across frames so that,
        /// after the aiming window, the lerp eases from the last aimed pose back to the animated
        /// one instead of snapping.
        /// </summary>
        float currentArmRotation;
        float currentRightArmRotation;
        float currentLeftArmRotation;
        float currentChest1Rotation;
        float currentChest2Rotation;
        float currentChest3Rotation;
        float currentHelmetWeightRotation;
        /// <summary>
        /// Seconds spent in the spear Attack state since the last reset. Under 0.5 the bones aim at
        /// the target, and from 0.5 on they ease back. PlayAnimation, Acting and entering Attack
        /// set it to zero.
        /// </summary>
        float rotationTimer;
        /// <summary>
        /// Aim angle in degrees from the arm bone to the target, after mirroring, the negative
        /// shift and clamping to -60..75.
        /// </summary>
        float angle;

        /// <summary>
        /// World position the spear aims at. Entering Attack sets it from the AI target and Acting
        /// sets it from BlockRaycast. The hook mirrors it in place, so the stored value itself may
        /// change.
        /// </summary>
        Vector2 mousePosAtAttack;

        /// <summary>
        /// Looked up in Start on this object or a parent; entering the Attack state reads its
        /// Target, so it must be present by then.
        /// </summary>
        SpecialNpcAI specialAI;
        /// <summary>
        /// Whether the track 3 swim loop is on, so a state change starts or stops it only when the
        /// controller type actually changes.
        /// </summary>
        bool swimming;
        /// <summary>
        /// Latest state from AnimationStateChanged; the per-frame hook reads it to choose the base
        /// pose and to decide whether to aim.
        /// </summary>
        AnimationState state;

        SkinType skin;
        /// <summary>
        /// The setter stores the value and applies the matching skin, then resets slots to the
        /// setup pose so slot attachments are taken from the new skin. The getter only returns the
        /// field. Until the setter runs, the field holds Normal but this class has applied no skin.
        /// </summary>
        public SkinType Skin
        {
            get
            {
                return skin;
            }
            set
            {
                skin = value;

                // A value outside the two enum members is stored but changes nothing on the
                // skeleton.
                switch (skin)
                {
                    case SkinType.Normal:
                        skeleton.skeleton.SetSkin(normalSkin);
                        skeleton.skeleton.SetSlotsToSetupPose();
                        break;
                    case SkinType.Weapon:
                        skeleton.skeleton.SetSkin(weaponSkin);
                        skeleton.skeleton.SetSlotsToSetupPose();
                        break;
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine. The first yield puts off all wiring to the next frame, so entity
        /// events raised before then reach none of these handlers.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;

            // Searches this object and its parents; the result may be null, which matters only
            // once the Attack state is entered.
            specialAI = GetComponentInParent<SpecialNpcAI>();

            // Death is routed to the same handler as Damaged, so dying also plays the track 4 hit
            // flash.
            entity.ChangeAnimationState += AnimationStateChanged;
            entity.Damaged += Damaged;
            entity.Death += Damaged;
            // Lets the entity call Refresh to reset bones and facing.
            entity.RegisterVisibleRefresh(this);

            if (backstep)
            {
                backstep.BackStep += OnBackStep;
            }

            // Every Spine event on any track goes to OnEvent; only the three named sound events do
            // anything there.
            skeleton.state.Event += OnEvent;

            // The skeleton must have all six bones named below, since FindBone returns null for a
            // missing name and the rotation reads that follow would then fail.
            if (weaponType == WeaponHandle.Spear || weaponType == WeaponHandle.Bow)
            {
                arms = skeleton.skeleton.FindBone("arm rotation");
                rightArm = skeleton.skeleton.FindBone("right arm");
                leftArm = skeleton.skeleton.FindBone("left arm");
                chest1 = skeleton.skeleton.FindBone("chest1");
                chest2 = skeleton.skeleton.FindBone("chest2");
                chest3 = skeleton.skeleton.FindBone("chest3");

                // The left and right arms both fall back to the rotation of the shared "arm
                // rotation" bone, not to their own setup values.
                defaultArmRotation = arms.Rotation;
                defaultChest1Rotation = chest1.Rotation;
                defaultChest2Rotation = chest2.Rotation;
                defaultChest3Rotation = chest3.Rotation;

                // Spine-Unity raises UpdateLocal after animations have been applied to the local
                // bone values and before world transforms are computed. Rotations set here
                // therefore show in this frame's pose and are replaced by the animation again next
                // frame.
                skeleton.UpdateLocal += (ISkeletonAnimation a) =>
                {
                    // In the air, the base is the fixed default pose; on the ground, the base is
                    // whatever the current animations posed this frame.
                    if (state == AnimationState.Airborne ||
                            state == AnimationState.Jump ||
                            state == AnimationState.Fall)
                    {
                        animRightArmRotation = defaultArmRotation;
                        animLeftArmRotation = defaultArmRotation;

                        animChest1Rotation = defaultChest1Rotation;
                        animChest2Rotation = defaultChest2Rotation;
                        animChest3Rotation = defaultChest3Rotation;
                    }
                    else
                    {
                        // Must be read before any write below, or the next frames would take the
                        // code's own offsets as the animated pose and add to them again.
                        animRightArmRotation = rightArm.Rotation;
                        animLeftArmRotation = leftArm.Rotation;

                        animChest1Rotation = chest1.Rotation;
                        animChest2Rotation = chest2.Rotation;
                        animChest3Rotation = chest3.Rotation;
                    }

                    //This allows to Rotate bones in Code depending on the target position. This way it is possible to aim SpecialNPCs

                    if (state == AnimationState.Attack && weaponType == WeaponHandle.Spear)
                    {
                        // Aiming runs only for Spear in the Attack state; Bow only refreshes the
                        // base values above. Each frame closes deltaTime*10 of the gap: at 60 fps
                        // that is about 0.167 of the distance, and at 10 fps or slower the factor
                        // reaches 1 and Mathf.Lerp clamps it, so the bones jump straight to the
                        // animated pose.
                        float lerpValue = Time.deltaTime * 10;

                        // After half a second the aimed pose eases back toward the animation,
                        // starting from the values written on the last aiming frame.
                        if (rotationTimer > 0.5f)
                        {
                            currentRightArmRotation = Mathf.Lerp(currentRightArmRotation, animRightArmRotation, lerpValue);
                            currentLeftArmRotation = Mathf.Lerp(currentLeftArmRotation, animLeftArmRotation, lerpValue);
                            currentChest1Rotation = Mathf.Lerp(currentChest1Rotation, animChest1Rotation, lerpValue);
                            currentChest2Rotation = Mathf.Lerp(currentChest2Rotation, animChest2Rotation, lerpValue);
                            currentChest3Rotation = Mathf.Lerp(currentChest3Rotation, animChest3Rotation, lerpValue);

                            rightArm.Rotation = currentRightArmRotation;
                            leftArm.Rotation = currentLeftArmRotation;

                            chest1.Rotation = currentChest1Rotation;
                            chest2.Rotation = currentChest2Rotation;
                            chest3.Rotation = currentChest3Rotation;
                        }
                        else
                        {
                            // The arm bone's skeleton-space offset is added to the object's
                            // position to get the aiming origin. A target to the left is reflected
                            // across the origin's vertical line, so the angle describes height
                            // only: origin x 2 and target x -1 gives -1 + 3*2 = 5, which is 3
                            // units to the right. The reflected value is stored back, so later
                            // frames do not mirror it again unless the origin moves past it.
                            Vector2 npcPos = new Vector2(transform.position.x + arms.WorldX, transform.position.y + arms.WorldY);

                            //Mirror the target position to the right side of the NPC

                            if (mousePosAtAttack.x < npcPos.x)
                                mousePosAtAttack.x += (npcPos.x - mousePosAtAttack.x) * 2f;

                            // Converts Atan2 from radians to degrees. Because the mirrored target
                            // is never left of the origin, the result lies in -90..90: a target 3
                            // right and 3 up gives 45.
                            angle = Mathf.Atan2(mousePosAtAttack.y - npcPos.y, mousePosAtAttack.x - npcPos.x) * 180 / Mathf.PI;

                            // Downward angles are moved up by 10 degrees, so -30 becomes -20 and
                            // -5 becomes 5, which then takes the upward branch below.
                            if (angle < 0)
                                angle = angle + 10; //Correct angle if angle is negative

                            // Limits the pose to 60 degrees down and 75 up: a target straight
                            // below gives -90, then -80 after the shift, then -60.
                            angle = Mathf.Clamp(angle, -60f, 75f);

                            // Upward aims turn the right arm 0.6 and the left arm 0.9 per degree,
                            // and the chest bones 0.15, 0.2 and 0.25 from top to bottom. At 45
                            // degrees that adds 27, 40.5, 6.75, 9 and 11.25 to the animated
                            // rotations.
                            if (angle >= 0)
                            {
                                currentRightArmRotation = animRightArmRotation + (angle * 0.6f);
                                currentLeftArmRotation = animLeftArmRotation + (angle * 0.6f * 1.5f);

                                currentChest1Rotation = animChest1Rotation + (angle * 0.15f);
                                currentChest2Rotation = animChest2Rotation + (angle * 0.2f);
                                currentChest3Rotation = animChest3Rotation + (angle * 0.25f);
                            }
                            else
                            {
                                // Downward aims lean more on the chest and less on the arms: at
                                // -60 the arms get -15 and -22.5, and the chest bones get -12, -15
                                // and -18.
                                currentRightArmRotation = animRightArmRotation + (angle * 0.25f);
                                currentLeftArmRotation = animLeftArmRotation + (angle * 0.25f * 1.5f);

                                currentChest1Rotation = animChest1Rotation + (angle * 0.2f);
                                currentChest2Rotation = animChest2Rotation + (angle * 0.25f);
                                currentChest3Rotation = animChest3Rotation + (angle * 0.3f);
                            }

                            // Written every frame during the aiming window; the current values are
                            // kept so the ease-back branch starts from exactly this pose.
                            rightArm.Rotation = currentRightArmRotation;
                            leftArm.Rotation = currentLeftArmRotation;

                            chest1.Rotation = currentChest1Rotation;
                            chest2.Rotation = currentChest2Rotation;
                            chest3.Rotation = currentChest3Rotation;
                        }
                        // Advances only while the spear attack branch runs, so time spent in any
                        // other state does not use up the aiming window.
                        rotationTimer += Time.deltaTime;
                    }
                };
            }

            // Starts the looping base idle on track 0 with the plain name, whatever the skin or
            // weapon; later state changes pick the variants.
            skeleton.state.SetAnimation(0, "idle", true);
        }

        /// <summary>
        /// Maps the event name to a sound kind: Footstep is 1, Jump is 2, Fall is 3, and any other
        /// name is 0 and ignored. The surface under the NPC then decides which clip plays.
        /// </summary>
        void OnEvent(Spine.TrackEntry trackEntry, Spine.Event e)
        {
            //If a footstep event is detected, play footstep sound according to Coverage or Block here below
            int source = e.Data.Name == "Footstep" ? 1
                : e.Data.Name == "Jump" ? 2
                : e.Data.Name == "Fall" ? 3 : 0;

            if (source > 0)
            {
                // The probe starts at the object's position and moves down before each check, so
                // the first cell tested is 0.25 below it.
                Vector3 pos = transform.position;
                ushort item = 0;
                int iterations = 0;

                // Each pass steps 0.25 down and prefers the coverage at that cell over the block,
                // because the block is read only when the coverage id is 0.
                do
                {
                    pos.y -= 0.25f;
                    ChunkBlock block = Region.Instance.GetChunkBlock(pos);
                    item = (ushort)Region.Instance.GetCoverage(block.chunk, block.x, block.y);

                    // For an unsigned id, "<= 0" is the same as "== 0", so only an empty coverage
                    // falls through to the block.
                    if (item <= 0)
                        item = (ushort)Region.Instance.GetBlock(block.chunk, block.x, block.y);

                    // The loop runs at most twice, checking 0.25 and 0.5 below the origin, and
                    // stops after the first pass that finds a non-zero id. If both cells are
                    // empty, id 0 is looked up below.
                    iterations++;
                }
                while (item == 0 && iterations <= 1); //If Block is air (0), check Block below once

                Item result;

                // An id missing from the item database plays nothing. Coverage is tested before
                // Block, and an item that is neither plays nothing either.
                if (ItemDatabase.Instance.items.TryGetValue(item, out result))
                {
                    // Each clip is played only when its reference tests true, so a surface without
                    // a clip for this sound kind stays silent.
                    if (result is Coverage)
                    {
                        switch (source)
                        {
                            case 1:
                                if ((result as Coverage).footstep)
                                    AudioManager.Instance.SpawnAndPlay((result as Coverage).footstep, transform);
                                break;
                            case 2:
                                if ((result as Coverage).jump)
                                    AudioManager.Instance.SpawnAndPlay((result as Coverage).jump, transform);
                                break;
                            case 3:
                                if ((result as Coverage).fall)
                                    AudioManager.Instance.SpawnAndPlay((result as Coverage).fall, transform);
                                break;
                        }
                    }

                    else if (result is Block)
                    {
                        // Same mapping as for coverage, using the block's own clips.
                        switch (source)
                        {
                            case 1:
                                if ((result as Block).footstep)
                                    AudioManager.Instance.SpawnAndPlay((result as Block).footstep, transform);
                                break;
                            case 2:
                                if ((result as Block).jump)
                                    AudioManager.Instance.SpawnAndPlay((result as Block).jump, transform);
                                break;
                            case 3:
                                if ((result as Block).fall)
                                    AudioManager.Instance.SpawnAndPlay((result as Block).fall, transform);
                                break;
                        }
                    }
                }
            }
        }

        public void Refresh()
        {
            // Clears any bone rotations left by the aiming hook or earlier animations before
            // facing is set.
            skeleton.skeleton.SetBonesToSetupPose();
            // Flips when the last faced direction is negative, or positive when the entity's
            // direction is inverted. A direction of 0 never flips in either mode.
            if ((entity.invertedDirection) ? (entity.LastFacedDirection > 0) : (entity.LastFacedDirection < 0))
                skeleton.skeleton.FlipX = true;
            else
                skeleton.skeleton.FlipX = false;
        }

        public override float PlayAnimation(string animName, bool hideMainHand = false, bool loop = false, float time = -1)
        {
            // Resetting the timer restarts the spear aiming window for the new action.
            rotationTimer = 0f;

            // Actions go on track 1, layered over the track 0 base animation.
            var entry = skeleton.state.SetAnimation(1, animName, loop);

            // A one-shot with no time given is followed by an empty animation 0.05 s after its
            // length. The method returns 0.25 s less than that: a 1.0 s animation queues the empty
            // at 1.05 and returns 0.8. Time 0, or a loop with no time, queues nothing and returns
            // 100000 as an effectively endless duration, so the track stays until RemoveAnimation
            // or OnBackStep clears it.
            if (time < 0 && !loop)
            {
                float t = entry.Animation.Duration + 0.05f;
                skeleton.state.AddEmptyAnimation(1, 0.001f, t);
                return t - 0.25f;
            }
            else if (time == 0 || (loop && time < 0))
                return 100000f;

            // A positive time, for a loop or a one-shot, ends the action after exactly that many
            // seconds and returns that time.
            skeleton.state.AddEmptyAnimation(1, 0.001f, time);

            return time;
        }

        public override void RemoveAnimation()
        {
            // Fades track 1 out over 0.2 s instead of cutting it.
            skeleton.state.SetEmptyAnimation(1, 0.2f);
        }

        public override bool IsExecutingAnimation()
        {
            // True while track 1 holds any entry, including the empty animation that is still
            // fading out after RemoveAnimation.
            return skeleton.state.GetCurrent(1) != null;
        }

        protected void Damaged(object sender, DamageInfoEventArgs args)
        {
            // The flash plays once on track 4 and is followed by an empty animation after its full
            // length with no mix, so it drops out at once instead of fading.
            var dmg = skeleton.state.SetAnimation(4, "hit bright", false);
            skeleton.state.AddEmptyAnimation(4, 0.0f, dmg.animation.duration);
        }

        protected void Acting(object sender, ActionEventArgs args)
        {
            // Same timer reset as PlayAnimation, so an action started here also gets a fresh
            // aiming window.
            rotationTimer = 0f;
            // The aim target comes from BlockRaycast world coordinates here, not from the AI
            // target used in the Attack state.
            mousePosAtAttack = BlockRaycast.GetWorldCoordinates();
            var entry = skeleton.state.SetAnimation(1, args.AnimationName, false);
            // The speed scales the track entry's playback, so 2 plays the action twice as fast.
            entry.TimeScale = args.AnimationSpeed;
            // Ends the action 0.05 s after the animation's length through a queued empty
            // animation, the same margin PlayAnimation uses.
            skeleton.state.AddEmptyAnimation(1, 0.001f, entry.animation.duration + 0.05f);
        }

        public void OnBackStep(object sender, System.EventArgs args)
        {
            // Removes track 1 at once with no mix, cutting any running action when the backstep
            // fires.
            skeleton.state.ClearTrack(1);
        }

        protected void StartSwimming()
        {
            swimming = true;
            // The swim loop sits on its own track 3, so it layers over whatever the state handler
            // puts on track 0.
            skeleton.state.SetAnimation(3, "swim", true);
        }

        protected void StopSwimming()
        {
            swimming = false;
            // Fades the swim layer out over 0.2 s.
            skeleton.state.SetEmptyAnimation(3, 0.2f);
        }

        protected void AnimationStateChanged(object sender, AnimationEventArgs args)
        {
            // The state is stored first, so the bone hook uses it from the next skeleton update.
            // The swim check then runs on every state change, whatever the new state, which means
            // starting or stopping swimming is noticed only when some state event fires.
            state = args.State;

            //Set animation on swim state change here too in case is not already swimming and is a swim controller

            if (entity.ActiveController is ISwimController)
            {
                // The flag keeps a repeated state change from restarting the swim loop from its
                // first frame.
                if (!swimming)
                {
                    StartSwimming();
                }
            }
            else if (swimming)
            {
                StopSwimming();
            }

            switch (args.State)
            {
                case AnimationState.Idle:

                    // Coming from Fall plays the landing once and queues idle; a delay of 0 makes
                    // Spine start the idle when the landing ends.
                    if (args.PreviousState == AnimationState.Fall)
                    {
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.SetAnimation(0, "falling end", false);
                            skeleton.state.AddAnimation(0, "idle", true, 0);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.SetAnimation(0, "falling end", false);
                                    skeleton.state.AddAnimation(0, "idle", true, 0);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.SetAnimation(0, "falling end one handed weapon", false);
                                    skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0);
                                    break;
                                case WeaponHandle.TwoHanded:
                                    skeleton.state.SetAnimation(0, "falling end two handed weapon", false);
                                    skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.SetAnimation(0, "falling end bow", false);
                                    skeleton.state.AddAnimation(0, "idle bow", true, 0);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.SetAnimation(0, "falling end spear", false);
                                    skeleton.state.AddAnimation(0, "idle spear", true, 0);
                                    break;
                            }
                        }
                    }

                    else if (args.PreviousState == AnimationState.Crouch)
                    {
                        // Coming from Crouch plays the stand-up once before queuing the idle loop.
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.SetAnimation(0, "crouch up", false);
                            skeleton.state.AddAnimation(0, "idle", true, 0f);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.SetAnimation(0, "crouch up", false);
                                    skeleton.state.AddAnimation(0, "idle", true, 0f);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.SetAnimation(0, "crouch up one handed weapon", false);
                                    skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0f);
                                    break;
                                case WeaponHandle.TwoHanded:
                                    skeleton.state.SetAnimation(0, "crouch up two handed weapon", false);
                                    skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0f);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.SetAnimation(0, "crouch up bow", false);
                                    skeleton.state.AddAnimation(0, "idle bow", true, 0f);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.SetAnimation(0, "crouch up spear", false);
                                    skeleton.state.AddAnimation(0, "idle spear", true, 0f);
                                    break;
                            }
                        }
                    }

                    else if (args.PreviousState == AnimationState.Slide
                                || args.PreviousState == AnimationState.Attack)
                    {
                        // After a slide or attack the idle is only queued, so the skid or attack
                        // animation on track 0 finishes before idle starts.
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.AddAnimation(0, "idle", true, 0f);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.AddAnimation(0, "idle", true, 0f);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.AddAnimation(0, "idle one handed weapon", true, 0f);
                                    break;
                                case WeaponHandle.TwoHanded:
                                    skeleton.state.AddAnimation(0, "idle two handed weapon", true, 0f);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.AddAnimation(0, "idle bow", true, 0f);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.AddAnimation(0, "idle spear", true, 0f);
                                    break;
                            }
                        }
                    }

                    else
                    {
                        // From any other state, idle replaces the current track 0 animation at
                        // once. In this and every weapon switch below, BareHands uses the plain
                        // names and an unlisted weapon value leaves track 0 unchanged.
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.SetAnimation(0, "idle", true);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.SetAnimation(0, "idle", true);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.SetAnimation(0, "idle one handed weapon", true);
                                    break;
                                case WeaponHandle.TwoHanded:
                                    skeleton.state.SetAnimation(0, "idle two handed weapon", true);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.SetAnimation(0, "idle bow", true);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.SetAnimation(0, "idle spear", true);
                                    break;
                            }
                        }
                    }
                    break;
                case AnimationState.Walk:
                    // Walking loops with no lead-in.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "walk", true);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "walk", true);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "walk one handed weapon", true);
                                break;
                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "walk two handed weapon", true);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "walk bow", true);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "walk spear", true);
                                break;
                        }
                    }
                    break;
                case AnimationState.BackWalk:
                    // Only Bow has its own backward walk; every other weapon, and the Normal skin,
                    // use the plain "walk back".
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "walk back", true);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "walk back", true);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "walk back", true);
                                break;
                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "walk back", true);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "walk back bow", true);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "walk back", true);
                                break;
                        }
                    }
                    break;
                case AnimationState.Run:

                    // A time scale of 1.25 plays the run 25% faster, so a 1 s cycle takes 0.8 s.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "run", true).TimeScale = 1.25f;
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "run", true).TimeScale = 1.25f;
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "run one handed weapon", true).TimeScale = 1.25f;
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "run two handed weapon", true).TimeScale = 1.25f;
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "run bow", true).TimeScale = 1.25f;
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "run spear", true).TimeScale = 1.25f;
                                break;
                        }
                    }
                    break;
                case AnimationState.BackRun:
                    // Same 1.25 speed-up as forward running; again only Bow has its own backward
                    // clip.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "run back bow", true).TimeScale = 1.25f;
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "run back", true).TimeScale = 1.25f;
                                break;
                        }
                    }
                    break;
                case AnimationState.Slide:
                    // The skid plays once. When Idle follows, it is queued behind this skid.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "skid", false);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "skid", false);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "skid one handed weapon", false);
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "skid two handed weapon", false);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "skid bow", false);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "skid spear", false);
                                break;
                        }
                    }
                    break;
                case AnimationState.Jump:
                    // The jump plays once; a following Airborne state queues its animation behind
                    // it.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "jump", false);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "jump", false);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "jump one handed weapon", false);
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "jump two handed weapon", false);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "jump bow", false);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "jump spear", false);
                                break;
                        }
                    }
                    break;
                case AnimationState.Airborne:
                    // Straight after a jump, airborne is queued to start when the jump ends; from
                    // any other state it replaces the current animation at once.
                    if (args.PreviousState == AnimationState.Jump)
                    {
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.AddAnimation(0, "airborne", false, 0);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.AddAnimation(0, "airborne", false, 0);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.AddAnimation(0, "airborne one handed weapon", false, 0);
                                    break;

                                case WeaponHandle.TwoHanded:
                                    skeleton.state.AddAnimation(0, "airborne two handed weapon", false, 0);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.AddAnimation(0, "airborne bow", false, 0);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.AddAnimation(0, "airborne spear", false, 0);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.SetAnimation(0, "airborne", false);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.SetAnimation(0, "airborne", false);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.SetAnimation(0, "airborne one handed weapon", false);
                                    break;

                                case WeaponHandle.TwoHanded:
                                    skeleton.state.SetAnimation(0, "airborne two handed weapon", false);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.SetAnimation(0, "airborne bow", false);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.SetAnimation(0, "airborne spear", false);
                                    break;
                            }
                        }
                    }
                    break;
                case AnimationState.Fall:
                    // Coming from Airborne queues a one-shot falling start and then the falling
                    // loop, each starting when the previous one ends.
                    if (args.PreviousState == AnimationState.Airborne)
                    {
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.AddAnimation(0, "falling start", false, 0);
                            skeleton.state.AddAnimation(0, "falling", true, 0);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.AddAnimation(0, "falling start", false, 0);
                                    skeleton.state.AddAnimation(0, "falling", true, 0);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.AddAnimation(0, "falling start one handed weapon", false, 0);
                                    skeleton.state.AddAnimation(0, "falling one handed weapon", true, 0);
                                    break;

                                case WeaponHandle.TwoHanded:
                                    skeleton.state.AddAnimation(0, "falling start two handed weapon", false, 0);
                                    skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.AddAnimation(0, "falling start bow", false, 0);
                                    skeleton.state.AddAnimation(0, "falling bow", true, 0);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.AddAnimation(0, "falling start spear", false, 0);
                                    skeleton.state.AddAnimation(0, "falling spear", true, 0);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // From other states the falling loop is queued with a 0.2 s delay measured
                        // from the start of the last entry on track 0, so the current animation
                        // keeps playing for at most 0.2 s first.
                        if (Skin == SkinType.Normal)
                        {
                            skeleton.state.AddAnimation(0, "falling", true, 0.2f);
                        }
                        else
                        {
                            switch (weaponType)
                            {
                                case WeaponHandle.BareHands:
                                    skeleton.state.AddAnimation(0, "falling", true, 0.2f);
                                    break;
                                case WeaponHandle.OneHanded:
                                    skeleton.state.AddAnimation(0, "falling one handed weapon", true, 0.2f);
                                    break;

                                case WeaponHandle.TwoHanded:
                                    skeleton.state.AddAnimation(0, "falling two handed weapon", true, 0.2f);
                                    break;
                                case WeaponHandle.Bow:
                                    skeleton.state.AddAnimation(0, "falling bow", true, 0.2f);
                                    break;
                                case WeaponHandle.Spear:
                                    skeleton.state.AddAnimation(0, "falling spear", true, 0.2f);
                                    break;
                            }
                        }
                    }
                    break;
                case AnimationState.Crouch:
                    // Crouching plays the down motion once, then loops the crouch pose; the
                    // matching stand-up is handled by the Idle case.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "crouch down", false);
                        skeleton.state.AddAnimation(0, "crouch", true, 0);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "crouch down", false);
                                skeleton.state.AddAnimation(0, "crouch", true, 0);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "crouch down one handed weapon", false);
                                skeleton.state.AddAnimation(0, "crouch one handed weapon", true, 0);
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "crouch down two handed weapon", false);
                                skeleton.state.AddAnimation(0, "crouch two handed weapon", true, 0);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "crouch down bow", false);
                                skeleton.state.AddAnimation(0, "crouch bow", true, 0);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "crouch down spear", false);
                                skeleton.state.AddAnimation(0, "crouch spear", true, 0);
                                break;
                        }
                    }
                    break;
                case AnimationState.Attack:

                    // The target is captured once, on entering the state; the bone hook aims at
                    // this position for the next half second of the spear attack.
                    mousePosAtAttack = specialAI.Target.TargetablePosition;

                    rotationTimer = 0f;

                    // The attack animation ignores skin and weapon, and with no controller the
                    // previous base animation keeps playing.
                    if (attackController != null)
                        skeleton.state.SetAnimation(0, attackController.CurrentMobAttack.animationName, false);

                    break;
                case AnimationState.Hurt:
                    // OneHanded and TwoHanded share the one-handed hit clip here and in the
                    // knockback and death cases.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "hit", false);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "hit", false);
                                break;
                            case WeaponHandle.OneHanded:
                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "hit one handed weapon", false);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "hit bow", false);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "hit spear", false);
                                break;
                        }
                    }

                    break;
                case AnimationState.Knockback:
                    // Both parts play once, so the last knockback frame holds until another state
                    // replaces it.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "knock back intro", false);
                        skeleton.state.AddAnimation(0, "knock back", false, 0);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "knock back intro", false);
                                skeleton.state.AddAnimation(0, "knock back", false, 0);
                                break;
                            case WeaponHandle.OneHanded:
                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "knock back intro one handed weapon", false);
                                skeleton.state.AddAnimation(0, "knock back one handed weapon", false, 0);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "knock back intro bow", false);
                                skeleton.state.AddAnimation(0, "knock back bow", false, 0);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "knock back intro spear", false);
                                skeleton.state.AddAnimation(0, "knock back spear", false, 0);
                                break;
                        }
                    }
                    break;
                case AnimationState.KnockbackEnd:
                    // The end of the knockback is followed by the stand-up, each played once.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "knock back end", false);
                        skeleton.state.AddAnimation(0, "stand up", false, 0);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "knock back end", false);
                                skeleton.state.AddAnimation(0, "stand up", false, 0);
                                break;
                            case WeaponHandle.OneHanded:
                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
                                skeleton.state.AddAnimation(0, "stand up one handed weapon", false, 0);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "knock back end bow", false);
                                skeleton.state.AddAnimation(0, "stand up bow", false, 0);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "knock back end spear", false);
                                skeleton.state.AddAnimation(0, "stand up spear", false, 0);
                                break;
                        }
                    }
                    break;
                case AnimationState.Death:
                    // Clears track 2 with no mix before playing the knockback end. No stand-up is
                    // queued, so the body stays in the down pose.
                    skeleton.state.SetEmptyAnimation(2, 0f);
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "knock back end", false);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "knock back end", false);
                                break;
                            case WeaponHandle.OneHanded:
                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "knock back end one handed weapon", false);
                                break;
                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "knock back end bow", false);
                                break;
                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "knock back end spear", false);
                                break;
                        }
                    }
                    break;
                case AnimationState.Backstep:
                    // Plays the intro once and then loops the backstep until BackStepEnd or
                    // another state replaces it.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "backstep intro", false);
                        skeleton.state.AddAnimation(0, "backstep", true, 0);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "backstep intro", false);
                                skeleton.state.AddAnimation(0, "backstep", true, 0);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "backstep intro one handed weapon", false);
                                skeleton.state.AddAnimation(0, "backstep one handed weapon", true, 0);
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "backstep intro two handed weapon", false);
                                skeleton.state.AddAnimation(0, "backstep two handed weapon", true, 0);
                                break;

                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "backstep intro bow", false);
                                skeleton.state.AddAnimation(0, "backstep bow", true, 0);
                                break;

                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "backstep intro spear", false);
                                skeleton.state.AddAnimation(0, "backstep spear", true, 0);
                                break;
                        }
                    }
                    break;
                case AnimationState.BackStepEnd:
                    // Plays the closing backstep animation once; whichever state comes next
                    // replaces it.
                    if (Skin == SkinType.Normal)
                    {
                        skeleton.state.SetAnimation(0, "backstep end", false);
                    }
                    else
                    {
                        switch (weaponType)
                        {
                            case WeaponHandle.BareHands:
                                skeleton.state.SetAnimation(0, "backstep end", false);
                                break;
                            case WeaponHandle.OneHanded:
                                skeleton.state.SetAnimation(0, "backstep end one handed weapon", false);
                                break;

                            case WeaponHandle.TwoHanded:
                                skeleton.state.SetAnimation(0, "backstep end two handed weapon", false);
                                break;

                            case WeaponHandle.Bow:
                                skeleton.state.SetAnimation(0, "backstep end bow", false);
                                break;

                            case WeaponHandle.Spear:
                                skeleton.state.SetAnimation(0, "backstep end spear", false);
                                break;
                        }
                    }
                    break;
                case AnimationState.Plowing:
                    // From here on the names ignore skin and weapon. Plowing and both harvest
                    // animations loop, while watering, the two impacts, sleeping and sitting play
                    // once and hold their last frame.
                    skeleton.state.SetAnimation(0, "plowing", true);
                    break;
                case AnimationState.Watering:
                    skeleton.state.SetAnimation(0, "watering", false);
                    break;
                case AnimationState.HarvestUp:
                    skeleton.state.SetAnimation(0, "harvest", true);
                    break;
                case AnimationState.HarvestDown:
                    skeleton.state.SetAnimation(0, "harvest down", true);
                    break;
                case AnimationState.ShortFallImpact:
                    skeleton.state.SetAnimation(0, "falling end short impact", false);
                    break;
                case AnimationState.LongFallImpact:
                    skeleton.state.SetAnimation(0, "falling end large impact", false);
                    break;
                case AnimationState.Sleep:
                    skeleton.state.SetAnimation(0, "sleeping", false);
                    break;
                case AnimationState.Sit:
                    skeleton.state.SetAnimation(0, "sit", false);
                    break;
            }
        }
    }
}
