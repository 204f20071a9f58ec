using System;
using System.Collections;
using System.Collections.Generic;
using MapEditor;
using UnityEngine;

namespace EntityManager
{
    /// <summary>
    /// Entity class, this component starts all of the rest of the modular components.
    /// This component should never be disabled, because others would not know that it is disable and will give errors.
    /// </summary>
    [SelectionBase]
    public class Entity : MonoBehaviour, IInspectable
    {
        /// <summary>
        /// Receives the state before and after each assignment to CurrentState.
        /// </summary>
        public delegate void StateDelegate(State previous, State current);

        public delegate void ActiveDelegate(bool active);

        public delegate void BehaviorDelegate(AIBehavior behavior);

        public delegate void DirectionDelegate(int direction);

        public delegate void CrouchDelegate(bool crouched);

        /// <summary>
        /// Waiting holds an entity frozen in LateUpdate until its bounds are visible within
        /// entityData.distanceToStart, then switches it to Normal. Stopped skips all movement after
        /// the info refresh. Kill sets Dead.
        /// </summary>
        public enum State
        {
            Normal
            ,
            Stopped
            ,
            Waiting
            ,
            Dead
            ,
            Acting,
        }

        /// <summary>
        /// Not kept by Unity serialization; Init gives the entity a new Guid only while this is
        /// still Guid.Empty, so a value assigned before Init is kept.
        /// </summary>
        [NonSerialized] public Guid guid = Guid.Empty;

        /// <summary>
        /// Lower clamp on Velocity.y applied by AddVelocity, MultiplyVelocity and SetVelocityY. For
        /// example, with -20, adding -5 to a velocity of -18 gives -23, which is clamped back to
        /// -20.
        /// </summary>
        [Range(-40, 0)] public float terminalVelocity = -20.0f;

        /// <summary>
        /// Translate drops any step where both |x| and |y| are at most this value. With 0.01, a
        /// step of (0.005, -0.008) does not move the transform, while (0.02, 0) does.
        /// </summary>
        public float skinSize = 0.01f;

        /// <summary>
        /// FallDamage compares realYVelocity, which is not clamped, against minSpeedForFallDamage.
        /// The amount is Utils.Normalize of that speed between the min and max values, times MaxHp,
        /// rounded up. Both thresholds are negative because falling speeds are negative.
        /// </summary>
        public bool allowFallDamage = true;
        public float minSpeedForFallDamage = -25.0f;
        public float maxSpeedForFallDamage = -60.0f;

        /// <summary>
        /// Exposed to the map editor through DrawInspector. Spawn actions run from
        /// ExecuteActionsOnSpawn and again from OnEnable on later re-enables; death actions run
        /// inside Kill before the Death event.
        /// </summary>
        public ConditionGroup spawnCondition = new ConditionGroup();
        public EventActionGroup actionsOnDeath = new EventActionGroup();
        public EventActionGroup actionsOnSpawn = new EventActionGroup();

        public Chunk chunk;
        /// <summary>
        /// Both are taken from this GameObject in Init and given this entity through their own
        /// Init; LateUpdate and DoCollisions use collision without a null check.
        /// </summary>
        private Gravity gravity;
        private Collision collision;

        public bool showAnimationStates;

        public event BehaviorDelegate BehaviorChange;
        public event StateDelegate StateChange;
        public event ActiveDelegate ProtectionChange;

        /// <summary>
        /// DoCollisions runs the upward check, and passes the ground-collision flag to the downward
        /// check, only while Velocity.y is above minus this value. With 5, an entity falling at -6
        /// skips the upward check.
        /// </summary>
        public float speedToIgnoreCollision = 5.0f;

        /// <summary>
        /// When false, Init deactivates the object outside the map editor and hides its renderers;
        /// it then waits for ActivateEntity.
        /// </summary>
        public bool startActive = true;
        public bool switchCollidersOnDirectionChange = true;

        /// <summary>
        /// When false, a non-constant hitbox that has damaged this entity is stored in attackers
        /// and cannot damage it again until that hitbox raises OnDeactivate.
        /// </summary>
        public bool allowMultipleDamage;

        /// <summary>
        /// While set, both Damage overloads and FallDamage return without effect; Kill does not
        /// check it. Use SetProtection to change it if listeners to ProtectionChange need to know.
        /// </summary>
        public bool protection;
        public bool aggressive;
        private AIBehavior behavior;
        public Faction faction;

        /// <summary>
        /// Set by SetPosition so that the next LateUpdate skips its collision or gravity step once,
        /// instead of resolving collisions for the teleported position in that frame.
        /// </summary>
        private bool skipNextCollision;
        private State state;
        /// <summary>
        /// The setter raises StateChange on every assignment, including when the new state equals
        /// the old one.
        /// </summary>
        public State CurrentState
        {
            get { return state; }
            set
            {
                State prev = state;
                
                state = value;
                
                if (StateChange != null)
                {
                    StateChange(prev, state);
                }
            }
        }
        public Vector2 Velocity { get; set; }
        public virtual Vector2 PreviousVelocity { get; set; }

        /// <summary>
        /// Vertical speed that ignores terminalVelocity. AddVelocity accumulates it and
        /// SetVelocityY overwrites it, while Velocity.y stays clamped. For example, with terminal
        /// -20, four additions of -8 from rest leave Velocity.y at -20 but realYVelocity at -32.
        /// That is below the default fall-damage minimum of -25, so long falls still hurt.
        /// </summary>
        private float realYVelocity;

        /// <summary>
        /// Lets the next AnimationState assignment pass even when the value has not changed. It is
        /// cleared on that assignment, even if the Fall or Airborne suppression then discards the
        /// value.
        /// </summary>
        public bool forceNextStateChange;

        /// <summary>
        /// Local offset of the point that others aim at. The x part is mirrored by
        /// TargetablePosition according to facing.
        /// </summary>
        [HideInInspector] public Vector3 targetablePosition;

        public Vector3 TargetablePosition
        {
            // The x offset is multiplied by LastFacedDirection and negated again for inverted art,
            // and z is taken only from the transform. For example, an offset (0.3, 1) with facing
            // -1, no inversion, at position (10, 5) gives (9.7, 6).
            get { return new Vector3(targetablePosition.x * LastFacedDirection * (invertedDirection ? -1 : 1), targetablePosition.y) + transform.position; }
            set { targetablePosition = value; }
        }

        /// <summary>
        /// The setter raises BehaviorChange on every assignment, even when the same behavior is set
        /// again.
        /// </summary>
        public AIBehavior Behavior
        {
            get { return behavior; }
            set
            {
                behavior = value;

                if (BehaviorChange != null)
                {
                    BehaviorChange(behavior);
                }
            }
        }

        /// <summary>
        /// lastFramePosition is recorded straight after movement and collisions in LateUpdate;
        /// lastPosition at the very end of it. SetPosition resets both to the teleport target.
        /// </summary>
        [HideInInspector] public Vector3 lastFramePosition;
        [HideInInspector] public Vector3 lastPosition;

        /// <summary>
        /// Marks an entity that may be shown. Init sets it when the entity starts active, and
        /// ActivateEntity sets it later. SetEnable does nothing until it is true.
        /// </summary>
        public bool activated;

        public SideDirection initialSide = SideDirection.Right;

        /// <summary>
        /// A change raises DirectionChanged with the facing value read before the update, and flips
        /// colliders if enabled. Every assignment then stores ±1 as the current facing and asks the
        /// child SpineBridge, looked up each time, to apply the side.
        /// </summary>
        public SideDirection InitialSide
        {
            get
            {
                return initialSide;
            }
            set
            {
                if (initialSide != value)
                {
                    OnDirectionChanged(FacingDirection);
                    if (switchCollidersOnDirectionChange) FlipColliders();
                }
                
                initialSide = value;
                
                if (initialSide == SideDirection.Left)
                {
                    FacingDirection = -1;
                }
                else
                {
                    FacingDirection = 1;
                }
                
                GetComponentInChildren<SpineBridge>().SetInitialSide();
            }
        }

        public string id;
        [Tooltip("Check this if the initial direction is left.")]
        public bool invertedDirection;

        /// <summary>
        /// Filled in component order by GetComponents in Init. All the index fields below, and
        /// activeController, point into this array.
        /// </summary>
        protected EntityController[] controllers;
        /// <summary>
        /// Each entry is refreshed every LateUpdate while CharacterBounds reports the entity
        /// visible within 10 units; RegisterVisibleRefresh adds entries and nothing here removes
        /// them.
        /// </summary>
        private readonly List<IVisibleRefresh> visibleRefresh = new List<IVisibleRefresh>();
        protected List<EntityController> controllersToUpdate;
        /// <summary>
        /// Transforms of child Rigidbody2D objects not tagged NoFlip. FlipColliders mirrors their
        /// local x position and x scale.
        /// </summary>
        protected List<Transform> collidersForSwitching = new List<Transform>();

        protected List<HitBox> attackers;
        /// <summary>
        /// Set as soon as the spawn coroutine starts, before its two-frame wait, so ActivateEntity
        /// cannot start a second run.
        /// </summary>
        protected bool executedActionsOnSpawn;

        /// <summary>
        /// Index of the controller that currently moves the entity. Change it through
        /// SetActiveController so the old controller receives OnLoseControl.
        /// </summary>
        protected int activeController;
        public EntityController ActiveController
        {
            get { return controllers[activeController]; }
        }

        /// <summary>
        /// Init resets each index to -1, meaning no such controller; properties and the arbitration
        /// pass test against -1 before use.
        /// </summary>
        protected int groundControllerIndex;
        protected int airControllerIndex;
        protected int swimControllerIndex;
        protected int deathControllerIndex;
        protected int attackControllerIndex;
        protected int damageControllerIndex;
        protected int crouchControllerIndex;
        protected int handsControllerIndex;
        protected int flyCheatControllerIndex;
        protected int cameraModeControllerIndex;
        protected int dialogueControllerIndex;
        protected List<int> customControllerIndex;

        /// <summary>
        /// Returns the first controller in component order that is a T, or null. Because of the
        /// new() constraint, T must be a concrete class with a public parameterless constructor, so
        /// interfaces cannot be passed.
        /// </summary>
        public EntityController GetControllerOfType<T>() where T : new()
        {
            for (int i = 0; i < controllers.Length; i++)
            {
                if (controllers[i] is T)
                {
                    return controllers[i];
                }
            }
            
            return null;
        }
        
        protected SpineBridge spineBridge;

        public SpineBridge SpineBridge
        {
            get { return spineBridge; }
        }

        protected FallImpact fallImpact;

        protected BedController bedController;

        public BedController GetBedController
        {
            get
            {
                return bedController;
            }
        }

        protected SitController sitController;

        public SitController GetSitController
        {
            get
            {
                return sitController;
            }
        }

        [HideInInspector] public Vector3 center;

        private BaseInput input;

        public BaseInput Input
        {
            get { return input; }
        }

        private EntityInfo entityInfo;

        public EntityInfo EntityInfo
        {
            get { return entityInfo; }
        }

        private CharacterBounds characterBounds;

        public CharacterBounds CharacterBounds
        {
            get { return characterBounds; }
        }

        /// <summary>
        /// Seconds after leaving the ground during which a Fall or Airborne animation request is
        /// ignored, so short drops keep the current animation.
        /// </summary>
        public float timeForFallState = 0.1f;

        private AnimationState animationState;

        public AnimationState AnimationState
        {
            get { return animationState; }
            protected set
            {
                // Applies the value when forced, when it differs from the current one, or when the
                // active controller reports that its animation expires. Fall and Airborne are
                // rejected while TimeSinceGrounded is at most timeForFallState. With 0.1, a Fall
                // request 0.05 s after walking off a ledge is dropped, and one at 0.12 s is
                // applied.
                if (forceNextStateChange || value != animationState || controllers[activeController].AnimationExpires)
                {
                    forceNextStateChange = false;
                    
                    if ((value == AnimationState.Fall || value == AnimationState.Airborne) &&
                    	TimeSinceGrounded <= timeForFallState)
                    {
                    	return;
                    }

                    OnChangeAnimationState(value, animationState);
                    animationState = value;
                }
            }
        }

        /// <summary>
        /// Goes through the AnimationState setter, so the change, expiry and fall-time checks still
        /// apply; set forceNextStateChange first to bypass the equality check.
        /// </summary>
        public void ForceAnimationState(AnimationState state)
        {
            AnimationState = state;
        }
        
        /// <summary>
        /// Raises ChangeAnimationState with the current state as both new and previous, which also
        /// sets PreviousAnimationState to the current state.
        /// </summary>
        public void ForceOnChangeAnimationState()
        {
            OnChangeAnimationState(animationState, animationState);
        }

        private AnimationState previousAnimationState;

        public AnimationState PreviousAnimationState
        {
            get { return previousAnimationState; }
            protected set { previousAnimationState = value; }
        }

        /// <summary>
        /// Facing stored by the FacingDirection setter and by LateUpdate. It is used while the bow
        /// is not reloaded and whenever the active controller reports 0 for LastFacedDirection.
        /// </summary>
        protected int currentFacingDirection;

        public virtual int FacingDirection
        {
            get
            {
                // Holding a bow or plowing overrides everything. The entity faces the block under
                // BlockRaycast's world coordinates: -1 when that x is left of the entity,
                // otherwise 1, including when it is exactly level.
                if (handsControllerIndex != -1)
                {
                    Hands hands = controllers[handsControllerIndex] as Hands;
                    
                    if (hands.HoldingBow || hands.Plowing)
                    {
                        Vector2 blockPos = BlockRaycast.GetWorldCoordinates();
                        if (blockPos.x < transform.position.x)
                        {
                            return -1;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                }
                
                // Next, while the bow is not reloaded, the stored facing is kept so the entity
                // cannot turn. Otherwise the active controller decides. The setter only stores the
                // field and raises nothing.
                if (handsControllerIndex != -1 && (controllers[handsControllerIndex] as Hands).BowReloaded == false)
                {
                    return currentFacingDirection;
                }
                else
                {
                    return controllers[activeController].FacingDirection;
                }
            }
            set
            {
                currentFacingDirection = value;
            }
        }
        
        public virtual int LastFacedDirection
        {
            get
            {
                // Like FacingDirection without the aiming override. It falls back to the stored
                // facing whenever the active controller reports 0, so a value is still returned
                // while the entity stands idle.
                if ((controllers[activeController].FacingDirection == 0) || 
                    (handsControllerIndex != -1 && (controllers[handsControllerIndex] as Hands).BowReloaded == false))
                {
                    return currentFacingDirection;
                }
                else
                {
                    return controllers[activeController].FacingDirection;
                }
            }
        }

        protected int lastColliderDirection;

        /// <summary>
        /// Grounded stays true for this many seconds after contact ends. With 0.2, an entity that
        /// left a ledge 0.15 s ago still counts as grounded, and at 0.25 s it does not.
        /// </summary>
        public float GroundedLeeway { get { return groundedLeeway; } }

        [SerializeField]
        private float groundedLeeway = 0.2f;

        private bool grounded;

        public virtual bool Grounded
        {
            get
            {
                if (grounded || TimeSinceGrounded < groundedLeeway)
                {
                    return true;
                }
                
                return false;
            }
            protected set
            {
                // GroundedChange is raised only when the raw flag changes, not when the leeway
                // window ends.
                if (value != grounded)
                {
                    OnGroundedChange(value);
                }
                
                grounded = value;
            }
        }

        /// <summary>
        /// Raw contact state from the last SetGrounded, without the leeway.
        /// </summary>
        public virtual bool ReallyGrounded
        {
            get
            {
                return grounded;
            }
        }

        /// <summary>
        /// Reset to 0 by SetGrounded on every grounded frame and increased by Time.deltaTime on the
        /// others; it drives the grounded leeway and the fall-animation delay.
        /// </summary>
        public virtual float TimeSinceGrounded { get; protected set; }

        public virtual float DefaultGravity
        {
            get
            {
                // The base value from the Gravity component; the Gravity property below instead
                // gives the active controller's current value.
                return gravity.Value;
            }
        }
        
        public virtual float Gravity
        {
            get
            {
                return controllers[activeController].CurrentGravity;
            }
        }
        
        /// <summary>
        /// Runs only when the active controller allows it. Velocity is updated first and the move
        /// uses the new value: with gravity -40 and a step of 0.02 s, -10 becomes -10.8 and the
        /// entity moves down 0.216.
        /// </summary>
        public virtual void ApplyGravity()
        {
            if (controllers[activeController].ShouldApplyGravity)
            {
                AddVelocity(0.0f, Time.deltaTime * Gravity);
                Translate(0.0f, Velocity.y * Time.deltaTime, false);
            }
        }

        /// <summary>
        /// Each accessor returns null when Init found no such controller. The index was stored by
        /// an is-check in Init, so the cast matches.
        /// </summary>
        public IAirController AirController { 
            get
            {
                if (airControllerIndex != -1)
                {
                    return (IAirController) controllers[airControllerIndex];
                }
                
                return null;
            }
        }

        public IGroundController GroundController {
            
            get
            {
                if (groundControllerIndex != -1)
                {
                    return (IGroundController) controllers[groundControllerIndex];
                }
                
                return null;
            }
        }

        public ISwimController SwimController {
            
            get
            {
                if (swimControllerIndex != -1)
                {
                    return (ISwimController) controllers[swimControllerIndex];
                }
                
                return null;
            }
        }

        /// <summary>
        /// ActivateDownPassthrough keeps passthrough collisions off for this many seconds, and also
        /// for as long as Jump stays held.
        /// </summary>
        public float downPassthroughTime = 0.2f;
        private float downPasstroughTimer;
        /// <summary>
        /// Set by ActivateDownPassthrough and cleared in LateUpdate once Jump is no longer held.
        /// </summary>
        private bool passthroughJumpHeld;

        public EntityData entityData;
        
        /// <summary>
        /// Created once in Init; each raise updates and passes the same instance, so handlers that
        /// keep a reference will see the values of later raises.
        /// </summary>
        protected AnimationEventArgs animationEventArgs;
        protected DamageInfoEventArgs damageInfoEventArgs;
        protected GroundedEventArgs groundedEventArgs;
        /// <summary>
        /// Offset from the transform to the footprint's start point, computed on first use of
        /// Difference.
        /// </summary>
        private Vector3 difference;
        
        public Hands Hands
        {
            get
            {
                if (handsControllerIndex != -1)
                {
                    return controllers[handsControllerIndex] as Hands;
                }
                
                return null;
            }
        }

        private bool initialized;

        /// <summary>
        /// Set in Start. OnEnable uses it to ignore the enable that Unity performs before Start.
        /// </summary>
        private bool started;

        public bool Initialized
        {
            get { return initialized; }
        }

        public DialogueController DialogueController
        {
            get
            {
                if (dialogueControllerIndex != -1)
                {
                    return controllers[dialogueControllerIndex] as DialogueController;
                }
                
                return null;
            }
        }
        
        /// <summary>
        /// Calls Action on the dialogue controller that Init found; the DialogueController property
        /// returns null when there is none.
        /// </summary>
        public void ActivateDialogueController()
        {
            DialogueController.Action();
        }

        /// <summary>
        /// True only while the controller recorded as the attack controller is the active one.
        /// </summary>
        public bool IsAttacking()
        {
            if (activeController == attackControllerIndex)
            {
                return true;
            }

            return false;
        }

        public bool IsInUnderground()
        {
            // Divides y by 0.5 to get a row count and compares it with ten rows below the region
            // surface. At y 40 with surfaceLevel 100, 80 < 90 is true.
            return transform.position.y / 0.5f < Region.Instance.surfaceLevel - 10;
        }

        public bool goToGround;
        
        public event EventHandler<AnimationEventArgs> ChangeAnimationState;
        
        public event EventHandler<DamageInfoEventArgs> Damaged;
        public event EventHandler<DamageInfoEventArgs> Death;
        public event EventHandler<DamageInfoEventArgs> Hurted;
        public event EventHandler<EventArgs> Respawn;
        public event EventHandler<GroundedEventArgs> GroundedChange;

        public event DirectionDelegate DirectionChanged;
        public event CrouchDelegate CrouchChange;
        
        protected virtual void OnChangeAnimationState(AnimationState state, AnimationState previousState)
        {
            // PreviousAnimationState is updated even when no handler is subscribed.
            PreviousAnimationState = previousState;
            if (ChangeAnimationState != null)
            {
                animationEventArgs.UpdateAnimationEventArgs(state, previousState);
                ChangeAnimationState(this, animationEventArgs);
            }
        }
        
        public void Damage(DamageInfo info, bool ignoreDefense = false)
        {
            // Damage is ignored under protection, during dialogue or cutscenes, and in camera
            // mode; in these cases no event is raised and no hitbox is recorded.
            if (protection || GameManager.Instance.State == GameState.Dialogue || GameManager.Instance.State == GameState.Cutscene || GameManager.Instance.cameraMode)
            {
                return;	
            }

            // A hitbox already in attackers has hit this entity and has not yet been deactivated,
            // so this hit is dropped.
            if (info.Hitbox != null && attackers.Contains(info.Hitbox))
            {
                return;
            }
            
            // entityInfo.Damage decides whether the hit counts. Only then does the hurt reaction
            // run, the camera shake by hit power, the hitbox get recorded and Damaged get raised.
            if (entityInfo.Damage(info, ignoreDefense))
            {
                // The damage controller becomes active and Hurted is raised only when that
                // controller wants this hit, so a counted hit may deal damage without a hurt
                // reaction.
                if (damageControllerIndex != -1 && ((IDamageController) (controllers[damageControllerIndex])).WantsHurt(info))
                {
                    SetActiveController(damageControllerIndex);
                    ((IDamageController) (controllers[damageControllerIndex])).Hurt(info);

                    OnHurt(info);
                }
                
                if (info.HitPower == HitPower.Weak)
                {
                    GameManager.Instance.CamTrack.ShakeWeakHurt();
                }
                else if (info.HitPower == HitPower.Strong)
                {
                    GameManager.Instance.CamTrack.ShakeStrongHurt();
                }

                // Constant hitboxes are not recorded and may keep damaging every frame. Others are
                // blocked until OnHitboxDeactivate removes them.
                if (!allowMultipleDamage && info.Hitbox != null && !info.Hitbox.constant)
                {
                    attackers.Add(info.Hitbox);
                    info.Hitbox.OnDeactivate += OnHitboxDeactivate;
                }
                
                OnDamaged(info);    
            }
        }

        /// <summary>
        /// Builds physical damage of dmg points that hits near mid-height. Random.Range(-1, 2) on
        /// integers yields -1, 0 or 1, so each axis is jittered by -0.3, 0 or 0.3. For height 4,
        /// the contact y is position.y + 2 ± 0.3.
        /// </summary>
        public void Damage(int dmg, bool ignoreDefense = false)
        {
            DamageInfo info = DamageInfoFactory.Create(dmg, DamageType.Physical);
            info.ContactPoint = new Vector3((UnityEngine.Random.Range(-1, 2) * 0.3f) + transform.position.x,
                (UnityEngine.Random.Range(-1, 2) * 0.3f) + transform.position.y + (0.5f * entityData.height));
            
            Damage(info, ignoreDefense);
        }

        public void FallDamage()
        {
            // Applies only when the unclamped vertical speed is below the minimum threshold. With
            // the default -25, landing at -24 does nothing and landing at -30 deals damage.
            if (allowFallDamage && !protection && realYVelocity < minSpeedForFallDamage)
            {
                // if is not on water more deeper than shallow - this prevents falling deepdamage on water
                if (swimControllerIndex == -1 || (int)SwimController.GetDeepness() < 2)
                {
                    // The damage is rounded up and applied through Damage with defense ignored.
                    // The protection, dialogue, cutscene, camera-mode and hurt rules in Damage
                    // still apply.
                    int damage = Mathf.CeilToInt(Utils.Normalize(realYVelocity, minSpeedForFallDamage,
                            maxSpeedForFallDamage) * entityInfo.MaxHp);
                    Damage(damage, true);
                    
                    // If the entity survives and has a FallImpact controller, velocity is zeroed
                    // and the impact reaction gets the damage amount.
                    if (fallImpact && entityInfo.CurrentHp > 0)
                    {
                        Velocity = Vector2.zero;
                        fallImpact.Impact(damage);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no BedController or it is already sleeping; SitController is
        /// handled the same way in Sit.
        /// </summary>
        public void Sleep(Bed bed, SideDirection direction)
        {
            if (bedController && !bedController.IsSleeping)
            {
                bedController.Sleep(bed, direction);
            }
        }

        public void Sit(Chair chair, SideDirection direction)
        {
            if (sitController && !sitController.IsSitting)
            {
                sitController.Sit(chair, direction);
            }
        }
        
        public bool IsSleeping()
        {
            if (bedController && bedController.IsSleeping)
            {
                return true;
            }

            return false;
        }
        
        public bool IsSitting()
        {
            if (sitController && sitController.IsSitting)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The flag is set before the waits so that ActivateEntity and OnEnable see that spawn
        /// actions have begun. The actions run two frames after the coroutine starts, not inside
        /// Init.
        /// </summary>
        private IEnumerator ExecuteActionsOnSpawn()
        {
            executedActionsOnSpawn = true;
            yield return null;
            yield return null;
            actionsOnSpawn.Execute(this);
        }

        /// <summary>
        /// Order matters: info is updated, the death controller takes over, the state becomes Dead,
        /// which raises StateChange, the controller's Die runs, the camera shakes, and death
        /// actions run before the Death event. Protection is not checked here.
        /// </summary>
        public void Kill(DamageInfo info)
        {
            entityInfo.Kill(info);

            SetActiveController(deathControllerIndex);
            CurrentState = State.Dead;
            
            (controllers[deathControllerIndex] as IDeathController).Die();

            // The player always gets the strong shake; other entities shake according to hit
            // power, and those with neither weak nor strong power do not shake.
            if (info.HitPower == HitPower.Strong || gameObject.CompareTag("Player"))
            {
                GameManager.Instance.CamTrack.ShakeStrongHurt();
            }
            else if (info.HitPower == HitPower.Weak)
            {
                GameManager.Instance.CamTrack.ShakeWeakHurt();
            }

            actionsOnDeath.Execute(this);
            OnDeath(info);
        }

        protected virtual void OnDamaged(DamageInfo info)
        {
            if (Damaged != null)
            {
                damageInfoEventArgs.UpdateArgs(info);
                Damaged(this, damageInfoEventArgs);
            }
        }

        public virtual void OnHurt(DamageInfo info)
        {
            if (Hurted != null)
            {
                damageInfoEventArgs.UpdateArgs(info);
                Hurted(this, damageInfoEventArgs);
            }
        }

        protected virtual void OnDeath(DamageInfo info)
        {
            if (Death != null)
            {
                damageInfoEventArgs.UpdateArgs(info);
                Death(this, damageInfoEventArgs);
            }
            
            // The global death notice is raised whether or not something listens to Death on this
            // entity.
            GameManager.Instance.RaiseEntityDeath(entityData.id);
        }

        /// <summary>
        /// Raises Respawn with EventArgs.Empty when there is a subscriber.
        /// </summary>
        protected virtual void OnRespawn()
        {
            if (Respawn != null)
            {
                Respawn(this, EventArgs.Empty);
            }
        }
        
        protected virtual void OnGroundedChange(bool grounded)
        {
            if (GroundedChange != null)
            {
                groundedEventArgs.UpdateArgs(grounded);
                GroundedChange(this, groundedEventArgs);
            }
        }
        
        public virtual void OnCrouchChange(bool crouched)
        {
            if (CrouchChange != null)
            {
                CrouchChange(crouched);
            }
        }
        
        public virtual void OnDirectionChanged(int direction)
        {
            if (DirectionChanged != null)
            {
                DirectionChanged(direction);
            }
        }
        
        /// <summary>
        /// Entities tagged Player are not initialized from here; for all others Init runs here
        /// unless it has already run.
        /// </summary>
        void Start()
        {
            started = true;
            
            if (!initialized && !gameObject.CompareTag("Player"))
            {
                Init();
            }
        }

        /// <summary>
        /// Re-enabling after Start, once spawn actions have been started, runs them again, right
        /// away, with no two-frame wait; earlier enables are skipped.
        /// </summary>
        private void OnEnable()
        {
            if (started && executedActionsOnSpawn)
            {
                actionsOnSpawn.Execute(this);
            }
        }

        public void SetPosition(Vector3 position)
        {
            // The next LateUpdate skips collision or gravity once, and both stored positions are
            // reset so any comparison against the previous position sees no movement.
            skipNextCollision = true;
            transform.position = position;
            lastFramePosition = position;
            lastPosition = position;
        }

        public void Init()
        { 
            initialized = true;

            // A guid set before Init, for example by loading, is kept.
            if (guid == Guid.Empty)
            {
                guid = Guid.NewGuid();
            }

            lastFramePosition = transform.position;
            lastPosition = transform.position;
            
            // Each required component logs an error when missing but Init carries on, so later
            // calls on the missing component will fail.
            gravity = GetComponent<Gravity>();
            if (gravity != null)
            {
                gravity.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a Gravity");
            }
            
            collision = GetComponent<Collision>();
            if (collision != null)
            {
                collision.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a Collision");
            }
            
            input = GetComponentInChildren<BaseInput>();
            if (input != null)
            {
                input.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a Input");
            }
            
            characterBounds = GetComponent<CharacterBounds>();
            
            spineBridge = GetComponentInChildren<SpineBridge>();
            
            entityInfo = GetComponent<EntityInfo>();
            if (entityInfo != null)
            {
                entityInfo.Init(this);
            }
            else
            {
                Debug.LogError("A Entity must have a entity info.");
            }

            // Indices are reset to -1 and the lists are recreated, so running Init again rebuilds
            // the lookups from scratch.
            groundControllerIndex = -1;
            airControllerIndex = -1;
            swimControllerIndex = -1;
            deathControllerIndex = -1;
            attackControllerIndex = -1;
            damageControllerIndex = -1;
            handsControllerIndex = -1;
            crouchControllerIndex = -1;
            flyCheatControllerIndex = -1;
            cameraModeControllerIndex = -1;
            dialogueControllerIndex = -1;
            customControllerIndex = new List<int>();
            attackers = new List<HitBox>();
            controllersToUpdate = new List<EntityController>();

            // Each controller goes into the first category of this else-if chain that it matches;
            // one implementing both IGroundController and IAirController counts only as ground.
            // With two controllers of the same kind the later index wins, while custom controllers
            // are all kept.
            controllers = GetComponents<EntityController>();
            
            if (controllers.Length > 0)
            {
                activeController = 0;

                for (int i = 0; i < controllers.Length; i++)
                {
                    if (controllers[i] is IGroundController)
                    {
                        groundControllerIndex = i;
                    }
                    else if (controllers[i] is IAirController)
                    {
                        airControllerIndex = i;
                    }
                    else if (controllers[i] is ISwimController)
                    {
                        swimControllerIndex = i;
                    }
                    else if (controllers[i] is IDeathController)
                    {
                        deathControllerIndex = i;                    
                    }
                    else if (controllers[i] is IAttackController)
                    {
                        attackControllerIndex = i;
                    }
                    else if (controllers[i] is IDamageController)
                    {
                        damageControllerIndex = i;
                    }
                    else if (controllers[i] is ICrouchController)
                    {
                        crouchControllerIndex = i;
                    }
                    else if (controllers[i] is IHandsController)
                    {
                        handsControllerIndex = i;
                    }
                    else if (controllers[i] is FlyCheatController)
                    {
                        flyCheatControllerIndex = i;
                    }
                    else if (controllers[i] is CameraModeController)
                    {
                        cameraModeControllerIndex = i;
                    }
                    else if (controllers[i] is DialogueController)
                    {
                        dialogueControllerIndex = i;
                    }
                    else if (controllers[i] is ICustomController)
                    {
                        customControllerIndex.Add(i);

                        // FallImpact, BedController and SitController are found only among custom
                        // controllers, so they must also implement ICustomController to be cached.
                        if (controllers[i] is FallImpact)
                        {
                            fallImpact = controllers[i] as FallImpact;
                        }
                        else if (controllers[i] is BedController)
                        {
                            bedController = controllers[i] as BedController;
                        }
                        else if (controllers[i] is SitController)
                        {
                            sitController = controllers[i] as SitController;
                        }
                    }
                    
                    // Each controller is initialized in component order after its index is
                    // recorded, so it can see the lookups of controllers listed earlier but not
                    // those listed later.
                    controllers[i].Init(this);

                    if (controllers[i].WantsInternalUpdate)
                    {
                        controllersToUpdate.Add(controllers[i]);
                    }
                }

                // The ground controller is preferred as the starting one, then air. With neither,
                // index 0 stays active.
                if (groundControllerIndex != -1)
                {
                    activeController = groundControllerIndex;
                }
                else if (airControllerIndex != -1)
                {
                    activeController = airControllerIndex;
                }
            }

            animationEventArgs = new AnimationEventArgs(AnimationState.None, AnimationState.None);
            damageInfoEventArgs = new DamageInfoEventArgs();
            groundedEventArgs = new GroundedEventArgs(false);
            
            Rigidbody2D[] childs = GetComponentsInChildren<Rigidbody2D>();

            for (int i = 0; i < childs.Length; i++)
            {
                if (!childs[i].CompareTag("NoFlip"))
                {
                    collidersForSwitching.Add(childs[i].transform);
                }
            }
            
            // Only entities in a Region scene are registered with GameManager; Despawn unregisters
            // them.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
            {
                GameManager.Instance.RegisterEntity(this);
            }
            
            FacingDirection = InitialSide == SideDirection.Right ? 1 : -1;

            // Colliders start matching the art's orientation: 1 for right-facing art, -1 when
            // invertedDirection marks art drawn facing left.
            lastColliderDirection = invertedDirection ? -1 : 1;
            
            if (spineBridge != null)
            {
                spineBridge.SetInitialSide();
            }
            
            // When the configured start side differs from the way the art faces, direction
            // listeners are told the start side and colliders are flipped once to match. For
            // example, InitialSide Left with right-facing art raises -1 and flips.
            if (initialSide == SideDirection.Left && !invertedDirection)
            {
                OnDirectionChanged(-1);

                if (switchCollidersOnDirectionChange && lastColliderDirection == 1)
                {
                    FlipColliders();
                }
            }
            else if (initialSide == SideDirection.Right && invertedDirection)
            {
                OnDirectionChanged(1);
                
                if (switchCollidersOnDirectionChange && lastColliderDirection == -1)
                {
                    FlipColliders();
                }
            }

            // In the map editor every entity runs as active so it can be edited; elsewhere an
            // entity set not to start active is hidden until ActivateEntity.
            if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor && !startActive) 
            {
                gameObject.SetActive(false);
                if (spineBridge)
                {
                    spineBridge.DisableRenderers();
                }
            }
            else
            {
                activated = true;
                StartCoroutine(ExecuteActionsOnSpawn());
            }
        }

        public void SetEnable()
        {
            // Only entities that have already been activated can be re-enabled; others stay hidden
            // until ActivateEntity.
            if (activated)
            {
                gameObject.SetActive(true);
            }
        }

        public void SetDisable()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Makes the entity visible through the SpineBridge fade. Spawn actions start only if they
        /// have not been started before, either here or in Init.
        /// </summary>
        public void ActivateEntity()
        {
            activated = true;
            gameObject.SetActive(true);
            spineBridge.FadeToOpaque();
            
            if (!executedActionsOnSpawn)
            {
                StartCoroutine(ExecuteActionsOnSpawn());
            }
        }

        public void RegisterVisibleRefresh(IVisibleRefresh component)
        {
            visibleRefresh.Add(component);
        }

        public void Despawn()
        {
            GameManager.Instance.UnregisterEntity(this);
            // Unregisters before destroying so GameManager does not hold a destroyed entity.
            Destroy(gameObject);
        }

        /// <summary>
        /// Once the hitbox is deactivated it may damage this entity again on its next activation.
        /// </summary>
        private void OnHitboxDeactivate(HitBox hitbox)
        {
            attackers.Remove(hitbox);
        }

        private void LateUpdate()
        {
            // Entities are fully static in the map editor.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
            {
                return;
            }

            ChunkBlock chunkBlock = Region.Instance.GetChunkBlock();

            // Nothing runs, not even the info refresh, while the chunk that Region reports is
            // missing or unloaded.
            if (chunkBlock.chunk == null || chunkBlock.chunk.Loaded == false)
            {
                return;
            }

            // The info refresh runs before the Loading, Stopped and Waiting checks, so stopped or
            // waiting entities are still refreshed.
            entityInfo.Refresh();

            if (GameManager.Instance.State == GameState.Loading || CurrentState == State.Stopped)
            {
                return;
            }
            
            if (CurrentState == State.Waiting)
            {
                if (characterBounds.IsVisible(entityData.distanceToStart))
                {
                    CurrentState = State.Normal;
                }
                else
                {
                    return;
                }
            }

            // Prevents a very infrequent bug with Facing Direction where it just gets reset to 0
            int direction = FacingDirection;
            if (direction != 0)
            {
                // Colliders flip, and DirectionChanged is raised, only when switching is enabled
                // and the new direction differs from both the stored facing and the collider
                // orientation; with switching off, only the stored facing is updated.
                if (switchCollidersOnDirectionChange && direction != currentFacingDirection && lastColliderDirection != direction)
                {
                    OnDirectionChanged(direction);
                    FlipColliders();
                }
            
                currentFacingDirection = direction;
            }
            
            // The collision shape follows the active controller's crouch flag each frame, before
            // it moves.
            if (controllers[activeController].Crouching)
            {
                collision.Crouch();
            }
            else
            {
                collision.Uncrouch();
            }
            
            controllers[activeController].DoMove();

            // After a SetPosition the frame does no collision and no gravity, and the flag is
            // cleared.
            if (skipNextCollision)
            {
                skipNextCollision = false;
            }
            else if (controllers[activeController].ShouldDoCollisions)
            {
                DoCollisions(controllers[activeController].ShouldDoPassthroughCollisions);
            }
            else
            {
                // Controllers that opt out of collisions still get gravity through ApplyGravity,
                // which checks ShouldApplyGravity.
                ApplyGravity();
            }
            
            lastFramePosition = transform.position;

            // Grounded is updated before PreviousVelocity and the animation so that the Fall and
            // Airborne suppression uses this frame's TimeSinceGrounded.
            SetGrounded();
            PreviousVelocity = Velocity;
            
            AnimationState = controllers[activeController].AnimationState;
            
            for (int i = 0; i < controllersToUpdate.Count; i++)
            {
                controllersToUpdate[i].InternalUpdate();
            }
            
            // Passthrough by held jump ends on the first frame Jump is released; the timer started
            // by ActivateDownPassthrough may still be running.
            if (!input.GetKey("Jump"))
            {
                passthroughJumpHeld = false;
            }
            
            if (CharacterBounds && CharacterBounds.IsVisible(10.0f))
            {
                for (int i = 0; i < visibleRefresh.Count; i++)
                {
                    visibleRefresh[i].Refresh();
                }
            }
            
            // The controller is chosen after this frame's move, so a switch takes effect from the
            // next LateUpdate.
            ActiveControllerControl();
            lastPosition = transform.position;
        }

        private void FlipColliders()
        {
            // Negating the stored direction and every mirrored transform means that two calls
            // restore the original layout.
            lastColliderDirection *= -1;
            collision.FlipColliders();

            for (int i = 0; i < collidersForSwitching.Count; i++)
            {
                Transform tr = collidersForSwitching[i];

                tr.localPosition = new Vector3(tr.localPosition.x * -1.0f, tr.localPosition.y, tr.localPosition.z);
                tr.localScale = new Vector3(tr.localScale.x * -1.0f , tr.localScale.y, tr.localScale.z);
            }
        }

        private void ActiveControllerControl()
        {
            // Camera mode and fly mode override every other controller whenever they are on and
            // the entity has the matching controller.
            if (GameManager.Instance.cameraMode && cameraModeControllerIndex != -1)
            {
                SetActiveController(cameraModeControllerIndex);
                return;
            }

            if (GameManager.Instance.flyMode && flyCheatControllerIndex != -1)
            {
                SetActiveController(flyCheatControllerIndex);
                return;
            }
            
            // A controller that wants total control keeps it, and no hands, custom, swim or jump
            // logic runs.
            if (controllers[activeController].WantsTotalControl)
            {
                return;
            }

            // If the active controller allows it, hands that want restrictive movement take over
            // and move. Free movement only runs the hands' movement without changing the active
            // controller.
            if (controllers[activeController].AllowRestritiveMovement && handsControllerIndex != -1 && (controllers[handsControllerIndex] as IHandsController).WantsRestritiveMovement)
            {
                SetActiveController(handsControllerIndex);
                (controllers[handsControllerIndex] as IHandsController).DoRestritiveMovement();
                return;
            }

            if (controllers[activeController].AllowFreeMovement && handsControllerIndex != -1 && (controllers[handsControllerIndex] as IHandsController).WantsFreeMovement)
            {
                (controllers[handsControllerIndex] as IHandsController).DoFreeMovement();
            }

            // An active dialogue controller that still wants control keeps it; an inactive one
            // does not take over here.
            if (dialogueControllerIndex != -1 && controllers[dialogueControllerIndex].WantsControl && activeController == dialogueControllerIndex)
            {
                return;
            }
            
            for (int i = 0; i < customControllerIndex.Count; i++)
            {
                int index = customControllerIndex[i];
                
                // Custom controllers that can stop other movement are checked first, in the order
                // Init found them, and only the first that wants to act runs. Its Action runs
                // before the switch, so the previous controller is still active during it.
                if ((controllers[index] as ICustomController).CanStopOtherMovement && (controllers[index] as ICustomController).WantsAction)
                {
                    (controllers[index] as ICustomController).Action();
                    SetActiveController(index);
                    return;
                }
            }
            
            // A controller that wants control keeps it against the ordinary hands, custom, swim,
            // crouch and jump requests below.
            if (controllers[activeController].WantsControl)
            {
                return;
            }

            if (handsControllerIndex != -1 && (controllers[handsControllerIndex] as IHandsController).WantsRestritiveMovement)
            {
                SetActiveController(handsControllerIndex);
                (controllers[handsControllerIndex] as IHandsController).DoRestritiveMovement();
                return;
            }
            
            if (handsControllerIndex != -1 && (controllers[handsControllerIndex] as IHandsController).WantsFreeMovement)
            {
                (controllers[handsControllerIndex] as IHandsController).DoFreeMovement();
            }

            // Remaining custom controllers that want to act are activated before their Action
            // runs, in the order Init found them.
            for (int i = 0; i < customControllerIndex.Count; i++)
            {
                int index = customControllerIndex[i];
                
                if ((controllers[index] as ICustomController).WantsAction)
                {
                    SetActiveController(index);
                    (controllers[index] as ICustomController).Action();
                    return;
                }
            }
            
            // In water of depth category 2 or more, a swim stroke takes over first. A grounded
            // entity then returns to the ground controller, and otherwise the swim controller is
            // kept.
            if (swimControllerIndex != -1 && (int)(controllers[swimControllerIndex] as ISwimController).GetDeepness() >= 2)
            {
                if ((controllers[swimControllerIndex] as ISwimController).WantsSwimStroke)
                {
                    SetActiveController(swimControllerIndex);
                    (controllers[swimControllerIndex] as ISwimController).SwimStroke();
                    return;
                }
                else if (Grounded)
                {
                    SetActiveController(groundControllerIndex);
                    return;
                }
                else if ((int)(controllers[swimControllerIndex] as ISwimController).GetDeepness() >= 2)
                {
                    SetActiveController(swimControllerIndex);
                    return;
                }
            }
            
            // Crouch, then jump, then the ground or air default: crouching is checked before a
            // jump request.
            if (crouchControllerIndex != -1 && (controllers[crouchControllerIndex] as ICrouchController).WantsCrouch)
            {
                SetActiveController(crouchControllerIndex);
                (controllers[crouchControllerIndex] as ICrouchController).Crouch();
                return;
            }

            if ((controllers[airControllerIndex] as IAirController).WantsJump)
            {
                SetActiveController(airControllerIndex);
                (controllers[activeController] as IAirController).Jump();
                return;
            }
            
            // Grounded includes the leeway, so an entity a moment past a ledge stays on the ground
            // controller.
            if (Grounded)
            {
                if (groundControllerIndex != -1)
                {
                    SetActiveController(groundControllerIndex);
                }
                else
                {
                    SetActiveController(airControllerIndex);
                }
                
                return;
            }
            
            SetActiveController(airControllerIndex);
        }

        private void SetActiveController(int controllerIndex)
        {
            // Only an actual change reaches OnLoseControl, which is given the new controller.
            if (activeController != controllerIndex)
            {
                controllers[activeController].OnLoseControl(controllers[controllerIndex]);
                activeController = controllerIndex;
            }
        }

        public void SetDefaultController()
        {
            SetActiveController(groundControllerIndex);
        }

        public void ActivateDownPassthrough()
        {
            // For example, at Time.time 10.0 with 0.2, passthrough stays active until 10.2, or
            // longer while Jump is held.
            downPasstroughTimer = Time.time + downPassthroughTime;
            passthroughJumpHeld = true;
        }

        public bool IsDownPassthroughActive()
        {
            return passthroughJumpHeld || downPasstroughTimer > Time.time;
        }

        private void DoCollisions(bool shouldDoPassthroughCollisions)
        {
            // While down passthrough is active, the controller's passthrough collisions are
            // switched off for this frame.
            if (IsDownPassthroughActive())
            {
                shouldDoPassthroughCollisions = false;
            }
            
            bool doGroundCollision = false;
            
            // Both sides are checked when horizontal velocity is exactly zero; otherwise only the
            // side the entity is moving toward.
            if (Velocity.x >= 0)
            {
                collision.DoCollisions(RaycastDirection.Right);
            }
            
            if (Velocity.x <= 0)
            {
                collision.DoCollisions(RaycastDirection.Left);
            }

            if (Velocity.y > -speedToIgnoreCollision)
            {
                doGroundCollision = true;
                collision.DoCollisions(RaycastDirection.Up, recheckUp: true);
            }
            
            // Gravity is applied between the upward and downward checks, so the downward check
            // sees this frame's fall.
            ApplyGravity();
            
            // The second argument is false only while not rising and passthrough collisions are
            // on; the fourth is the flag from the upward check.
            collision.DoCollisions(RaycastDirection.Down, !(Velocity.y <= 0 && shouldDoPassthroughCollisions), true, doGroundCollision);

            if (Velocity.x > 0)
            {
                collision.DoStepCollision(RaycastDirection.Right);
            }
            else if (Velocity.x < 0)
            {
                collision.DoStepCollision(RaycastDirection.Left);
            }
            
            if (Velocity.y <= 0)
            {
                // The downhill step runs only while not rising.
                collision.DownTheHill(!shouldDoPassthroughCollisions);
            }

            // Clamps x to the playable strip. Above the surface height (surfaceLevel half-units)
            // the only limit is x ≥ 17. Below it x must lie between 20.5 and (width - 41) × 0.5;
            // for width 1000 the upper limit is 479.5.
            if (transform.position.y > (Region.Instance.surfaceLevel * 0.5f))
            {
                if (transform.position.x < 17.0f)
                {
                    transform.position = new Vector3(17.0f, transform.position.y, transform.position.z);
                }
            }
            else
            {
                if (transform.position.x < 20.5f)
                {
                    transform.position = new Vector3(20.5f, transform.position.y, transform.position.z);
                }
                else if (transform.position.x > ((Region.Instance.width - 41) * 0.5f))
                {
                    transform.position = new Vector3(((Region.Instance.width - 41) * 0.5f), transform.position.y, transform.position.z);
                }
            }

            // A one-shot request to settle the entity onto terrain; it is cleared at once, and the
            // camera is snapped to the player afterwards.
            if (goToGround)
            {
                goToGround = false;

                Vector2i p = Region.Instance.GetPlanetPosition(new Vector2(transform.position.x, transform.position.y));
                BlockID hitID = Region.Instance.GetBlock(p);

                // Starting inside a solid cell, the entity rises 0.5 per step until its own cell
                // is empty and a 3 by 6 cell area starting half a unit to its left holds no block.
                if (hitID > BlockID.None)
                {
                    do
                    {
                        hitID = Region.Instance.GetBlock(Region.Instance.GetPlanetPosition(new Vector2(transform.position.x, transform.position.y)));

                        if (hitID > BlockID.None)
                        {
                            Vector3 pos = transform.position;
                            pos.y += 0.5f;
                            transform.position = pos;
                        }
                        else
                        {
                            bool cont = false;
                            Vector2i tPos = Region.Instance.GetPlanetPosition(new Vector2(transform.position.x - 0.5f, transform.position.y));
                            for (int i = 0; i < 3; i++)
                            {
                                for (int j = 0; j < 6; j++)
                                {
                                    BlockID id = Region.Instance.GetBlock(new Vector2i(tPos.x + i, tPos.y + j));
                                    
                                    if (id > BlockID.None)
                                    {
                                        hitID = id;
                                        Vector3 pos = transform.position;
                                        pos.y += 0.5f;
                                        transform.position = pos;
                                        cont = true;
                                        break;
                                    }
                                }

                                if (cont)
                                {
                                    break;
                                }
                            }
                        }
                    } while (hitID > BlockID.None);
                }
                else
                {
                    // Starting in empty space, the entity drops 0.5 per step until the cell 0.25
                    // below its position is solid.
                    hitID = Region.Instance.GetBlock(Region.Instance.GetPlanetPosition(new Vector2(transform.position.x, transform.position.y - 0.25f)));

                    while (hitID == BlockID.None)
                    {
                        Vector3 pos = transform.position;
                        pos.y -= 0.5f;
                        transform.position = pos;
                        hitID = Region.Instance.GetBlock(Region.Instance.GetPlanetPosition(new Vector2(transform.position.x, transform.position.y - 0.25f)));
                    }
                    
                    bool doContinue;
                    // It then rises 0.5 per step until its width by height footprint, from
                    // GetStartCoordinates, contains no block.
                    do
                    {
                        Vector2i startCoords = GetStartCoordinates();
                        doContinue = true;

                        for (int i = 0; i < entityData.width; i++)
                        {
                            for (int j = 0; j < entityData.height; j++)
                            {
                                BlockID block = Region.Instance.GetBlock(new Vector2i(startCoords.x + i, startCoords.y + j));
                                if (block > BlockID.None)
                                {
                                    hitID = BlockID.None;
                                    Vector3 pos = transform.position;
                                    pos.y += 0.5f;
                                    transform.position = pos;
                                    doContinue = false;
                                    break;
                                }
                            }

                            if (!doContinue)
                            {
                                break;
                            }
                        }
                    } while (!doContinue);
                }
                
                GameManager.Instance.CamTrack.SetToPlayerPosition();
            }
        }
        
        public bool IsColliding(RaycastDirection direction, bool downPassthroughActive = false)
        {
            return collision.IsColliding(direction, downPassthroughActive);
        }
        
        /// <summary>
        /// Moves with the ground controller when grounded and one exists, otherwise with the air
        /// controller.
        /// </summary>
        public void DefaultDoMove()
        {
            if (Grounded && groundControllerIndex != -1)
            {
                controllers[groundControllerIndex].DoMove();
            }
            else
            {
                controllers[airControllerIndex].DoMove();
            }
        }
        
        private void CalculateDifference()
        {
            // Width / 2 and (Width - 1) / 2 are integer divisions, so both branches give Width / 2
            // rounded down. difference.x is that count × 0.5 - 0.375 and difference.y is -0.25.
            // Width 3 gives (0.125, -0.25) and width 4 gives (0.625, -0.25).
            var startCoordinates = new Vector2(transform.position.x - (Width % 2 == 0 ? Width / 2 : (Width - 1) / 2) * 0.5f + 0.5f * 0.75f,
                transform.position.y + 0.5f * 0.5f);
            difference.x = transform.position.x - startCoordinates.x;
            difference.y = transform.position.y - startCoordinates.y;
        }

        public int Width
        {
            get { return entityData.width; }
        }

        public int Height
        {
            get { return entityData.height; }
        }

        public int JumpHeight
        {
            get { return entityData.jumpHeight; }
        }
        
        public Vector3 Difference
        {
            get
            {
                // The y part is always -0.25, so after the first calculation the value is never
                // zero and it is not recalculated. It keeps the width in effect at first access.
                if (difference == Vector3.zero)
                {
                    CalculateDifference();
                }
                
                return difference;
            }
        }
    
        public Vector2i GetStartCoordinates()
        {
            // Maps the footprint's start point to a planet cell.
            Vector2i pos = Region.Instance.GetPlanetPosition((Vector2)(transform.position - this.Difference));
            BlockID posIndex = Region.Instance.GetBlock(pos.x, pos.y);

            // A solid cell that is not a platform moves the start up one row, so a footprint
            // starting inside the ground begins above it.
            if (posIndex > BlockID.None && !(ItemDatabase.Instance.GetItem<Block>((int)posIndex).platform))
            {
                pos.y++;
            }

            return pos;
        }
        
        
        protected virtual void SetGrounded()
        {
            // Collision-driven controllers take contact from the collision component; others
            // report grounded themselves.
            if (controllers[activeController].ShouldDoCollisions)
            {
                Grounded = collision.Grounded;
            }
            else
            {
                Grounded = controllers[activeController].Grounded;
            }
            
            // The raw flag is used here, so the timer starts the frame contact ends rather than
            // after the leeway.
            if (grounded)
            {
                TimeSinceGrounded = 0.0f;
            }
            else
            {
                TimeSinceGrounded += Time.deltaTime;
            }
        }

        public void SetProtection(bool value)
        {
            // ProtectionChange is raised only on an actual change.
            if (protection != value)
            {
                protection = value;
                
                if (ProtectionChange != null)
                {
                    ProtectionChange(value);
                }
            }
        }

        public void SetAggressive(bool value)
        {
            aggressive = value;

            // Entities without BaseMobAI get only the flag.
            BaseMobAI mobAi = GetComponent<BaseMobAI>();
            if (mobAi != null)
            {
                StartCoroutine(DoSetAggressive(mobAi.vision));
            }
        }
        
        /// <summary>
        /// Disables the vision object for 0.05 s and enables it again, so Unity runs its disable
        /// and enable callbacks once more.
        /// </summary>
        private IEnumerator DoSetAggressive(Vision vision)
        {
            vision.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.05f);
            vision.gameObject.SetActive(true);
        }

        public void SetTarget(Entity entity)
        {
            // Ignored on entities without BaseMobAI.
            BaseMobAI mobAi = GetComponent<BaseMobAI>();
            if (mobAi != null)
            {
                mobAi.SetTarget(entity);
            }
        }

        public virtual void Translate(float x, float y, bool applyYTransformsInWorldSpace = false)
        {
            var chunkBlock = Region.Instance.GetChunkBlock();

            // In an unloaded chunk the entity does not move and its velocity is zeroed.
            if (chunkBlock.chunk != null && chunkBlock.chunk.Loaded)
            {
                if (x > skinSize || y > skinSize || x < -skinSize || y < -skinSize)
                {
                    // In this mode y moves along world up and x along the entity's own axis, which
                    // only differ when the transform is rotated.
                    if (applyYTransformsInWorldSpace)
                    {
                        transform.Translate(0, y, 0,Space.World);
                        transform.Translate(x, 0, 0,Space.Self);
                    }
                    else
                    {
                        transform.Translate(x, y, 0,Space.Self);
                    }
                }
            }
            else
            {
                Velocity = Vector2.zero;
            }
        }
        
        public virtual void AddVelocity(float x, float y)
        {
            // realYVelocity gets the raw addition before the clamp, so it keeps growing past
            // terminal velocity.
            Velocity = new Vector2(Velocity.x + x, Velocity.y + y);
            realYVelocity += y;
            // ReSharper disable once InvertIf
            if (Velocity.y < terminalVelocity)
            {
                Velocity = new Vector2(Velocity.x, terminalVelocity);
            }
        }
        
        public virtual void MultiplyVelocity(float x, float y)
        {
            // realYVelocity is left unchanged here.
            Velocity = new Vector2(Velocity.x * x, Velocity.y * y);
            
            // ReSharper disable once InvertIf
            if (Velocity.y < terminalVelocity)
            {
                Velocity = new Vector2(Velocity.x, terminalVelocity);
            }
        }

        public virtual void SetVelocityX(float x)
        {
            // Only x changes; terminalVelocity and realYVelocity are not touched.
            Velocity = new Vector2(x, Velocity.y);
        }
        
        public virtual void SetVelocityY(float y)
        {
            Velocity = new Vector2(Velocity.x, y);
            // realYVelocity takes the unclamped value, so setting -30 with terminal -20 keeps -30
            // for fall damage while Velocity.y becomes -20.
            realYVelocity = y;
            
            // ReSharper disable once InvertIf
            if (Velocity.y < terminalVelocity)
            {
                Velocity = new Vector2(Velocity.x, terminalVelocity);
            }
        }

        public bool CheckAllowedDistance(int maxDistance)
        {
            // Measures to the block under BlockRaycast's world coordinates.
            return CheckAllowedDistance(maxDistance, BlockRaycast.GetWorldCoordinates());
        }
        
        public bool CheckAllowedDistance(int maxDistance, Vector2 worldPosition)
        {
            // Both points are floored to 0.5-unit cells, and each axis must differ by strictly
            // less than maxDistance. With 5 and the entity in cell (10, 10), cell (14, 6) passes
            // with differences 4 and 4, but (15, 10) fails on x.
            worldPosition.x = Mathf.Floor(worldPosition.x / 0.5f);
            worldPosition.y = Mathf.Floor(worldPosition.y / 0.5f);

            Vector2 pos = transform.position + center;
            pos.x = Mathf.Floor(pos.x / 0.5f);
            pos.y = Mathf.Floor(pos.y / 0.5f);

            Vector2 diff = new Vector2(Mathf.Abs(pos.x - worldPosition.x), Mathf.Abs(pos.y - worldPosition.y));
            
            if (diff.x < maxDistance && diff.y < maxDistance)
            {
                return true;
            }

            return false;
        }

        public string Title
        {
            get
            {
                EntitySerializer entitySerializer = GetComponent<EntitySerializer>();
                // Normal NPCs with a non-empty name in their NPC data use it; others use
                // entityName.
                if (entityData.type == TypeNPC.NormalNPC && 
                    entitySerializer.npc.NpcData != null &&
                    !String.IsNullOrEmpty(entitySerializer.npc.NpcData.name))
                {
                    return entitySerializer.npc.NpcData.name;
                }
                return entityData.entityName;
            }
        }
        
        public void DrawInspector(MapEditor.Inspector inspector)
        {
            EntitySerializer serializer = GetComponent<EntitySerializer>();
            
            // Each field shown here resaves this entity into the map when edited.
            inspector.AddField(this, "id", ResaveInMap);
            
            inspector.AddField(this, "startActive", ResaveInMap);
            
            inspector.AddField(this, "InitialSide", ResaveInMap);
            inspector.AddField(this, "protection", ResaveInMap);
            inspector.AddField(this, "aggressive", ResaveInMap);
            inspector.AddField(this, "Behavior", ResaveInMap);
            inspector.AddField(this, "faction", ResaveInMap);

            if (dialogueControllerIndex != -1)
            {
                DialogueController dialogueController = controllers[dialogueControllerIndex] as DialogueController;
                
                inspector.AddHeader("Dialogue");
                inspector.AddField(dialogueController, "allowConversation", ResaveInMap);
                inspector.AddField(dialogueController, "actorName", ResaveInMap);
                inspector.AddField(dialogueController, "dialogueName", ResaveInMap);
                inspector.AddField(dialogueController, "showName", ResaveInMap);
            }
            
            inspector.AddHeader("Stats");
            inspector.AddField(serializer, "overrideHp", ResaveInMap, true);
            // The hp and defense fields are added only while their override flags are set when the
            // inspector is drawn.
            if (serializer.overrideHp)
            {
                inspector.AddField(serializer, "hp", ResaveInMap);
            }
            
            inspector.AddField(serializer, "overrideDefense", ResaveInMap, true);
            if (serializer.overrideDefense)
            {
                inspector.AddField(serializer, "defense", ResaveInMap);
            }
            inspector.AddField(serializer, "damageMultiplier", ResaveInMap);

            if (entityData.type == TypeNPC.NormalNPC)
            {
                
                inspector.AddHeader("NPC Data");
                
                inspector.AddField(serializer, "customData", ResaveInMap, true);
                // NPC appearance fields use UpdateAndResaveInMap instead of ResaveInMap and appear
                // only with custom data on; the facial hair fields only for male NPCs.
                if (serializer.customData && serializer.npc.NpcData != null)
                {
                    inspector.AddField(serializer.npc.NpcData, "name", serializer.UpdateAndResaveInMap);
                    inspector.AddField(serializer.npc.NpcData, "face", serializer.UpdateAndResaveInMap);
                    inspector.AddField(serializer.npc.NpcData, "hair", serializer.UpdateAndResaveInMap);
                    inspector.AddField(serializer.npc.NpcData, "hairColor", serializer.UpdateAndResaveInMap);

                    if (entityData.gender == Gender.Male)
                    {
                        inspector.AddField(serializer.npc.NpcData, "facialHair", serializer.UpdateAndResaveInMap);
                        inspector.AddField(serializer.npc.NpcData, "facialHairColor", serializer.UpdateAndResaveInMap);
                    }
                    
                    inspector.AddField(serializer.npc.NpcData, "skinColor", serializer.UpdateAndResaveInMap);
                    
                    inspector.AddSet(serializer.npc.NpcData, "mainHand", "secondHand", "headEquip", "backEquip", "chestEquip", "pantsEquip", serializer.UpdateAndResaveInMap);
                    
                }
            }
            else if (entityData.type == TypeNPC.SpecialNPC)
            {
                SpecialNPCSpineBridge spine = GetComponentInChildren<SpecialNPCSpineBridge>();
                if (spine != null)
                {
                    inspector.AddField(spine, "Skin", ResaveInMap);
                }
            }
            
            inspector.AddConditions("Spawn Condition", spawnCondition, ResaveInMap);
            inspector.AddActions("Actions on Spawn", actionsOnSpawn, ResaveInMap);
            inspector.AddActions("Actions on Death", actionsOnDeath, ResaveInMap);
        }

        public void ResaveInMap()
        {
            // Hands this entity's EntitySerializer to the region map to resave.
            Region.Instance.map.ResaveEntity(GetComponent<EntitySerializer>());
        }
    }
}
