/*
 * Decides what an entity holds in its main and secondary hands and draws it on a Spine skeleton as
 * a sprite, a spawned object or a skeleton attachment. It also turns button input into timed hand
 * actions: melee swings, bow shots, mining, plowing, watering, eating, drinking, and placing
 * blocks or items. The movement side asks WantsRestritiveMovement or WantsFreeMovement and then
 * calls DoRestritiveMovement or DoFreeMovement; these start coroutines that set the shared acting,
 * Mining, Plowing, Watering and UsingItem flags read by WantsControl and AnimationState. Setting
 * MainHand clears those flags, picks the ActionInfo the coroutines time themselves by, and redraws
 * both hands. Listeners hear of changes only through the events, whose reused argument objects are
 * built in Init, so Init has to run before anything raises them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Spine.Unity;

namespace EntityManager
{
    /// <summary>
    /// Refresh is registered with the entity only when the GameObject carries the Player tag.
    /// Instances with ai set skip the menu-driven path in DraggingItemOnHand.
    /// </summary>
    public class Hands : EntityController, IHandsController, IVisibleRefresh
    {
        /// <summary>
        /// Raised only when HandWeaponHandle changes value. The same WeaponHandleEventArgs instance
        /// is updated and passed on every raise, so a handler that keeps a reference to it will see
        /// later values.
        /// </summary>
        public event System.EventHandler<WeaponHandleEventArgs> WeaponHandleChanged;
        /// <summary>
        /// Raised once per mining swing and once per eat or drink. The animation name and speed are
        /// packed into the shared ActionEventArgs that StartHoldingBow, ReleaseBow and
        /// SecondaryAnimChanged also reuse.
        /// </summary>
        public event System.EventHandler<ActionEventArgs> Acting;
        /// <summary>
        /// StartActing and StopActing come as one pair per plowing run and cover every plow cycle
        /// in between, unlike Acting, which repeats on each mining swing.
        /// </summary>
        public event ActingDelegate StartActing;
        public event GameManager.EmptyDelegate StopActing;
        /// <summary>
        /// Fired when an arrow is nocked and when it is loosed. Both pass speed 1 together with the
        /// bow's prep or shot animation name.
        /// </summary>
        public event System.EventHandler<ActionEventArgs> StartHoldingBow;
        public event System.EventHandler<ActionEventArgs> ReleaseBow;
        /// <summary>
        /// Raised from the SecondaryAnim setter before the new value is stored.
        /// </summary>
        public event System.EventHandler<ActionEventArgs> SecondaryAnimChanged;
        /// <summary>
        /// Raised on every MainHand assignment, including one that assigns the same stack again, as
        /// OnBackStep does.
        /// </summary>
        public event System.EventHandler MainHandChanged;
        /// <summary>
        /// Raised only when HoldingAnim actually flips.
        /// </summary>
        public event HoldingDelegate HoldingChanged;

        public delegate void ActingDelegate(string animationName, float animationSpeed);
        public delegate void HoldingDelegate(bool holding);

        /// <summary>
        /// The backing field stays null until this getter is read once; after that, both names
        /// refer to the same marker from GameManager.Instance.
        /// </summary>
        private PlaceMark PlaceMark {
            get {
                if(placeMark == null)
                {
                    placeMark = GameManager.Instance.placeMark;
                }
                return placeMark;
            }
        }
        private PlaceMark placeMark;
        public BaseMobAI ai;
        public string mainHandSlot;
        public string secondaryHandSlot;
        public SpriteRenderer mainHandSprite;
        public Transform mainHandObject;
        /// <summary>
        /// Reach limits in blocks, passed to entity.CheckAllowedDistance. The place limit governs
        /// placing blocks and items and watering. The mine limit governs mining, plowing, the tool
        /// marker and the movement checks for tools.
        /// </summary>
        public int maxBlocksToPlace;
        public int maxBlocksToMine;
        /// <summary>
        /// Read only by DoMove for air control. Acceleration is added per second of horizontal
        /// input, and maxSpeed both caps that acceleration and decides when airborne input is
        /// accepted.
        /// </summary>
        public float acceleration;
        public float maxSpeed;
        public SkeletonAnimation skeletonAnim;
        public SpineCharacter spineCharacter;
        /// <summary>
        /// Parent of the arrow that BowAttack nocks. The arrow is positioned in this transform's
        /// local space.
        /// </summary>
        public BoneFollowerPlus arrowHold;
        /// <summary>
        /// When set, every renderer spawned into the main hand moves to the NPC sorting layer at
        /// one order above npcOrder.ThisOrder.
        /// </summary>
        public NPCOrder npcOrder;

        /// <summary>
        /// When true, the hands draw nothing and report BareHands. The setter redraws only on an
        /// actual change, which FirstHandUpdate uses by toggling the value.
        /// </summary>
        private bool hideMainHand;
        public bool HideMainHand {
            get {
                return hideMainHand;
            }
            set {
                if(hideMainHand != value)
                {
                    hideMainHand = value;
                    UpdateMainHand();
                    UpdateSecondHand();
                }
            }
        }
        /// <summary>
        /// The nocked arrow while a bow shot is pending. BowAttack compares its own reference
        /// against this field to detect that the hand was switched during the draw.
        /// </summary>
        private Arrow arrow;
        /// <summary>
        /// Handles kept so that a later call can stop a running coroutine before starting another,
        /// and so that OnLoseControl and OnBackStep can cancel them.
        /// </summary>
        private IEnumerator attackCoroutine;
        private IEnumerator mineCoroutine;
        private IEnumerator plowingCoroutine;
        private IEnumerator wateringCoroutine;
        private IEnumerator useItemCoroutine;

        /// <summary>
        /// True for blocks and for Misc items flagged holdingAnim. Every other render path in
        /// UpdateMainHand sets it false.
        /// </summary>
        private bool holdingAnim;
        public bool HoldingAnim
        {
            get
            {
                return holdingAnim;
            }
            private set
            {
                if (holdingAnim != value)
                {
                    holdingAnim = value;
                    if(HoldingChanged != null)
                    {
                        HoldingChanged(value);
                    }
                }
            }
        }
        /// <summary>
        /// Deactivated on a strong hit, on death and when control is lost, so a swing that is cut
        /// short leaves no hitbox active.
        /// </summary>
        public HitBox[] hitboxes;
        /// <summary>
        /// Per-weapon timing and events. UpdateMainHand copies the matching one into
        /// currentActionInfo, which Attacking and the chained bow swing then read.
        /// </summary>
        public ActionInfo greatHammer;
        public ActionInfo greatSword;
        public ActionInfo hammer;
        public ActionInfo sword;
        public ActionInfo spear;
        public ActionInfo bow;

        /// <summary>
        /// Tool timings. DoMining, DoPlowing and DoWatering cast currentActionInfo to ToolInfo to
        /// read particlesTime and actionTime, so the held tool must have mapped to one of these.
        /// </summary>
        public ToolInfo pickaxe;
        public ToolInfo axe;
        public ToolInfo hoe;
        public ToolInfo wateringCan;

        /// <summary>
        /// ActionTime is the delay from the start until the item takes effect and the stack loses
        /// one unit; Duration is the whole use. With eatActionTime 0.4 and eatDuration 1.0, the
        /// food acts at 0.4 s and UsingItem clears 0.6 s later.
        /// </summary>
        [Header("Eat and Drink")]
        public ParticlesDelayActivator bran;
        public SFX eatingSound;
        public SFX drinkingSound;
        public float eatDuration;
        public float eatActionTime;
        public float drinkDuration;
        public float drinkActionTime;

        /// <summary>
        /// Only the weapon and tool branches of UpdateMainHand assign this. While a block,
        /// consumable or Misc is held, it still holds the last weapon or tool timing.
        /// </summary>
        private ActionInfo currentActionInfo;
        public ActionInfo CurrentActionInfo
        {
            get
            {
                return currentActionInfo;
            }
        }

        /// <summary>
        /// True when the main hand holds a Misc that has a secondaryAnim. CheckSecondaryAnim then
        /// draws that item's secondary attachment and animation even though the secondary hand is
        /// empty.
        /// </summary>
        private bool secondIsGhost;

        /// <summary>
        /// Tag checked on gameObject to limit the marker setup and the Refresh registration to the
        /// player.
        /// </summary>
        private const string l_player = "Player";

        [SerializeField]
        private ItemStack mainHand;
        /// <summary>
        /// Stack that HandBack restores into MainHand 0.05 s after the last item of the current
        /// stack is placed while inAux is true.
        /// </summary>
        public ItemStack AuxMainHand {
            get;
            set;
        }
        /// <summary>
        /// Setting this value cancels the hand's current state before the switch. The nocked arrow
        /// is destroyed, every action flag is cleared and the bow is marked reloaded. Then both
        /// hands are redrawn and listeners are told.
        /// </summary>
        public ItemStack MainHand
        {    
            get
            {
                return mainHand;
            }
            set
            {
                // Destroying and nulling the arrow makes a pending BowAttack find arrow !=
                // nockedArrow once the button is released, so it ends without firing.
                if(arrow)
                {
                    Destroy(arrow.gameObject);
                    arrow = null;
                }
                acting = false;
                Mining = false;
                Plowing = false;
                Watering = false;
                UsingItem = false;
                HoldingBow = false;
                BowReloaded = true;

                mainHand = value;
             
                // Computed before the redraw because CheckSecondaryAnim, called from
                // UpdateSecondHand, reads it.
                if (mainHand != null && mainHand.Item is Misc && !string.IsNullOrEmpty((mainHand.Item as Misc).secondaryAnim))
                {
                    secondIsGhost = true;
                }
                else
                {
                    secondIsGhost = false;
                }
                // An attack pose left over from the previous item is dropped to Idle.
                if (entity.AnimationState == AnimationState.Attack)
                {
                    entity.ForceAnimationState(AnimationState.Idle);
                }
                // The main hand is drawn first. A bow writes its attachment into the secondary
                // slot there, and UpdateSecondHand then decides whether that slot is cleared.
                UpdateMainHand();
                UpdateSecondHand();
                OnMainHandChanged();
                // Player only: the placement marker is pointed at the new item. Blocks show their
                // own block, pickaxes and axes show a generic block outline offset by a quarter
                // block, and Misc items show their own mark sprite and side. Any other item leaves
                // the marker as it was.
                if (mainHand && gameObject.CompareTag(l_player))
                {
                    if(mainHand.Item is Misc)
                    {
                        PlaceMark.SetSprite((mainHand.Item as Misc).placeMark, (mainHand.Item as Misc).placeMarkPosition, (mainHand.Item as Misc).defaultSide, false);
                    }else if(mainHand.Item is Block)
                    {
                        PlaceMark.SetBlock((BlockID)mainHand.Item.id);
                    }else if(mainHand.Item is ToolItem)
                    {
                        if((mainHand.Item as ToolItem).toolType == ToolType.Pickaxe || (mainHand.Item as ToolItem).toolType == ToolType.Axe)
                        {
                            PlaceMark.SetSprite(GameManager.Instance.markBlock, new Vector2(0.25f, 0.25f), SideDirection.Left, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When true, placing the last item of the stack starts HandBack to restore AuxMainHand.
        /// </summary>
        private bool inAux;

        [SerializeField]
        private ItemStack secondaryHand;
        /// <summary>
        /// Unlike MainHand, assigning here redraws both hands but resets no flags and raises no
        /// event.
        /// </summary>
        public ItemStack SecondaryHand {
            get {
                return secondaryHand;
            }
            set {
                secondaryHand = value;
                UpdateMainHand();
                UpdateSecondHand();
            }
        }
        /// <summary>
        /// Destroys every child of mainHandObject, walking from the last index to the first.
        /// </summary>
        public void RemoveMainHandObject()
        {
            Transform model = mainHandObject;
            for (int i = model.childCount - 1; i >= 0; i--)
            {
                Destroy(model.GetChild(i).gameObject);
            }
        }
        /// <summary>
        /// Spawns the item's own GameObject under mainHandObject and keeps its local transform,
        /// because instantiateInWorldSpace is false. The four overloads share this body and differ
        /// only in the source; the Misc overload spawns holdingPrefab instead.
        /// </summary>
        public void AddMainHandObject(Weapon weapon)
        {
            GameObject go = Instantiate(weapon.gameObject, mainHandObject, false);
            if (npcOrder != null)
            {
                // NPC hands render on the NPC layer one order above npcOrder.ThisOrder. When
                // npcOrder is null, spawned objects keep the prefab's own sorting.
                Renderer[] allRenderers = go.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    allRenderers[i].sortingLayerName = "NPC";
                    allRenderers[i].sortingOrder = npcOrder.ThisOrder + 1;
                }
            }
        }
        public void AddMainHandObject(ToolItem tool)
        {
            GameObject go = Instantiate(tool.gameObject, mainHandObject, false);
            if (npcOrder != null)
            {
                Renderer[] allRenderers = go.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    allRenderers[i].sortingLayerName = "NPC";
                    allRenderers[i].sortingOrder = npcOrder.ThisOrder + 1;
                }
            }
        }
        public void AddMainHandObject(Consumable consumable)
        {
            GameObject go = Instantiate(consumable.gameObject, mainHandObject, false);
            if (npcOrder != null)
            {
                Renderer[] allRenderers = go.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    allRenderers[i].sortingLayerName = "NPC";
                    allRenderers[i].sortingOrder = npcOrder.ThisOrder + 1;
                }
            }
        }
        public void AddMainHandObject(Misc misc)
        {
            GameObject go = Instantiate(misc.holdingPrefab, mainHandObject, false);
            if (npcOrder != null)
            {
                Renderer[] allRenderers = go.GetComponentsInChildren<Renderer>();
                for (int i = 0; i < allRenderers.Length; i++)
                {
                    allRenderers[i].sortingLayerName = "NPC";
                    allRenderers[i].sortingOrder = npcOrder.ThisOrder + 1;
                }
            }
        }
        /// <summary>
        /// Redraws the main hand from MainHand. Each branch chooses one of three render paths: the
        /// SpriteRenderer, a spawned child object, or a Spine attachment in mainHandSlot. It then
        /// clears the other two, so nothing from an earlier item lingers. Weapon and tool branches
        /// also pick currentActionInfo and the grip type.
        /// </summary>
        public void UpdateMainHand()
        {
            // An empty or hidden hand clears all three render paths. The secondary slot is cleared
            // too unless a non-Ammo item occupies it, which removes a bow that an earlier pass
            // drew there.
            if (!MainHand || hideMainHand)
            {
                HoldingAnim = false;
                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                RemoveMainHandObject();
                mainHandSprite.enabled = false;
                if (!SecondaryHand || SecondaryHand.Item is Ammo)
                {
                    skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, null);
                }
                HandWeaponHandle = WeaponHandle.BareHands;
                return;
            }

            // Every render case below clears the other two ways of drawing, so nothing from an
            // earlier item stays in the hand.
            if (mainHand.Item is Weapon)
            {
                HoldingAnim = false;
                Weapon weapon = mainHand.Item as Weapon;
                // Each melee type repeats the same three-way render switch and differs only in
                // grip and ActionInfo. Great hammer and great sword are TwoHanded, hammer and
                // sword are OneHanded, and the spear has its own Spear grip.
                switch (weapon.weaponType)
                {
                    case WeaponType.GreatHammer:
                        switch (weapon.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = weapon.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                // Sprites are drawn at the hand origin, at unit scale and rotated
                                // -90 degrees about z. The hoe below uses -80 degrees.
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(weapon);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, weapon.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.TwoHanded;
                        currentActionInfo = greatHammer;
                        break;
                    case WeaponType.GreatSword:
                        switch (weapon.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = weapon.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(weapon);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, weapon.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.TwoHanded;
                        currentActionInfo = greatSword;
                        break;
                    case WeaponType.Hammer:
                        switch (weapon.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = weapon.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(weapon);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, weapon.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.OneHanded;
                        currentActionInfo = hammer;
                        break;
                    case WeaponType.Sword:
                        switch (weapon.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = weapon.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(weapon);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, weapon.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.OneHanded;
                        currentActionInfo = sword;
                        break;
                    case WeaponType.Spear:
                        switch (weapon.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = weapon.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(weapon);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, weapon.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.Spear;
                        currentActionInfo = spear;
                        break;
                    // A bow is drawn as an attachment in the secondary slot, with the main slot
                    // left empty. UpdateSecondHand keeps that slot while the bow is held.
                    case WeaponType.Bow:
                        mainHandSprite.enabled = false;
                        RemoveMainHandObject();
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, weapon.attachmentName);
                        HandWeaponHandle = WeaponHandle.Bow;
                        currentActionInfo = bow;
                        break;
                    default:
                        HandWeaponHandle = WeaponHandle.OneHanded;
                        break;
                }
            }
            else if (mainHand.Item is ToolItem)
            {
                HoldingAnim = false;
                ToolItem tool = mainHand.Item as ToolItem;
                // Tool types map to grips: pickaxe, axe and watering can are OneHanded, and the
                // hoe is TwoHanded. An unknown tool type draws nothing and reports BareHands.
                switch (tool.toolType)
                {
                    case ToolType.Pickaxe:
                        switch (tool.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = tool.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(tool);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, tool.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.OneHanded;
                        currentActionInfo = pickaxe;
                        break;
                    case ToolType.Axe:
                        switch (tool.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = tool.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(tool);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, tool.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.OneHanded;
                        currentActionInfo = axe;
                        break;
                    case ToolType.Hoe:
                        switch (tool.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = tool.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -80);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(tool);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, tool.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.TwoHanded;
                        currentActionInfo = hoe;
                        break;
                    case ToolType.WateringCan:
                        switch (tool.renderType)
                        {
                            case Item.RenderType.Sprite:
                                mainHandSprite.sprite = tool.sprite;
                                mainHandSprite.transform.localPosition = Vector3.zero;
                                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                                mainHandSprite.transform.localScale = Vector3.one;
                                mainHandSprite.enabled = true;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                break;
                            case Item.RenderType.GameObject:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                                RemoveMainHandObject();
                                AddMainHandObject(tool);
                                break;
                            case Item.RenderType.Attachment:
                                mainHandSprite.enabled = false;
                                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, tool.attachmentName);
                                RemoveMainHandObject();
                                break;
                        }
                        HandWeaponHandle = WeaponHandle.OneHanded;
                        currentActionInfo = wateringCan;
                        break;
                    default:
                        mainHandSprite.enabled = false;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                        HandWeaponHandle = WeaponHandle.BareHands;
                        break;
                }
            }
            else if (mainHand.Item is Consumable)
            {
                // Consumables draw like the other items but report BareHands. RenderType.None is
                // handled only here and simply clears the hand.
                HoldingAnim = false;
                Consumable consumable = mainHand.Item as Consumable;
                switch (consumable.renderType)
                {
                    case Item.RenderType.Sprite:
                        mainHandSprite.sprite = consumable.sprite;
                        mainHandSprite.transform.localPosition = Vector3.zero;
                        mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                        mainHandSprite.transform.localScale = Vector3.one;
                        mainHandSprite.enabled = true;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                        break;
                    case Item.RenderType.GameObject:
                        mainHandSprite.enabled = false;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                        AddMainHandObject(consumable);
                        break;
                    case Item.RenderType.Attachment:
                        mainHandSprite.enabled = false;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, consumable.attachmentName);
                        RemoveMainHandObject();
                        break;
                    case Item.RenderType.None:
                        mainHandSprite.enabled = false;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                        break;
                }
                HandWeaponHandle = WeaponHandle.BareHands;
            }
            else if (mainHand.Item is Block)
            {
                // Blocks show their inventory icon in a holding pose: offset to (0.05, 0.175),
                // tilted 6.5 degrees and scaled by 1.2, with HoldingAnim set.
                HoldingAnim = true;
                Block block = mainHand.Item as Block;
                mainHandSprite.sprite = block.inventoryIcon;
                mainHandSprite.transform.localPosition = new Vector3(0.05f, 0.175f, 0);
                mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, 6.5f);
                mainHandSprite.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
                mainHandSprite.enabled = true;
                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                RemoveMainHandObject();
                HandWeaponHandle = WeaponHandle.BareHands;
            }
            else if (mainHand.Item is Misc)
            {
                // Misc items have three cases in priority order. An item with a secondaryAnim
                // draws nothing here, because CheckSecondaryAnim renders it into the secondary
                // slot. A holdingAnim item spawns holdingPrefab in the holding pose. Otherwise
                // holdingPrefab is spawned if present; failing that, the inventory icon is shown
                // when the item has a prefab, and if neither exists nothing is drawn.
                Misc misc = mainHand.Item as Misc;
                if (!string.IsNullOrEmpty(misc.secondaryAnim))
                {
                    HoldingAnim = false;
                    mainHandSprite.enabled = false;
                    skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                    RemoveMainHandObject();
                }
                else if (misc.holdingAnim)
                {
                    HoldingAnim = true;
                    mainHandSprite.enabled = false;
                    skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                    RemoveMainHandObject();
                    AddMainHandObject(misc);
                }
                else
                {
                    HoldingAnim = false;
                    if (misc.holdingPrefab != null)
                    {
                        mainHandSprite.enabled = false;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                        AddMainHandObject(misc);
                    }
                    else if (misc.prefab != null)
                    {
                        mainHandSprite.sprite = misc.inventoryIcon;
                        mainHandSprite.transform.localPosition = Vector3.zero;
                        mainHandSprite.transform.localEulerAngles = new Vector3(0, 0, -90);
                        mainHandSprite.transform.localScale = Vector3.one;
                        mainHandSprite.enabled = true;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                    }
                    else
                    {
                        mainHandSprite.enabled = false;
                        skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                        RemoveMainHandObject();
                    }
                }
                HandWeaponHandle = WeaponHandle.BareHands;
            }
            else
            {
                // Any other item type draws nothing and reports BareHands.
                HoldingAnim = false;
                mainHandSprite.enabled = false;
                skeletonAnim.Skeleton.SetAttachment(mainHandSlot, null);
                RemoveMainHandObject();
                HandWeaponHandle = WeaponHandle.BareHands;
            }
        }
        /// <summary>
        /// Refreshes the secondary slot after CheckSecondaryAnim. The slot is cleared when the
        /// hands are hidden, or when there is no secondary item, no ghost item and the main hand is
        /// not a bow. For example, a sword with an empty off hand clears it, while a bow keeps the
        /// attachment that UpdateMainHand put there.
        /// </summary>
        public void UpdateSecondHand()
        {
            CheckSecondaryAnim();
            if (hideMainHand ||((!SecondaryHand && !secondIsGhost) && (!MainHand || !(MainHand.Item is Weapon) || (MainHand.Item as Weapon).weaponType != WeaponType.Bow)))
            {
                skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, null);
            }
        }
        /// <summary>
        /// Subscribed in Init to the Spine character's armor updates; each update redraws both
        /// hands.
        /// </summary>
        private void OnArmorUpdate()
        {
            UpdateMainHand();
            UpdateSecondHand();
        }
        /// <summary>
        /// Chooses the secondary animation and attachment in priority order. Hidden hands only
        /// clear the animation here. A Misc in the secondary hand wins, then a ghost Misc from the
        /// main hand. Otherwise the animation is cleared, and the slot is emptied when the main
        /// hand is empty or holds a non-bow weapon. A bow or a non-weapon main item leaves the slot
        /// as it was.
        /// </summary>
        public void CheckSecondaryAnim()
        {
            if (hideMainHand)
            {
                SecondaryAnim = null;
                return;
            }
            if (secondaryHand && secondaryHand.Item is Misc)
            {
                SecondaryAnim = (secondaryHand.Item as Misc).secondaryAnim;
                skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, (secondaryHand.Item as Misc).secondaryAttachment);
                return;
            }
            if (secondIsGhost)
            {
                SecondaryAnim = (mainHand.Item as Misc).secondaryAnim;
                skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, (mainHand.Item as Misc).secondaryAttachment);
                return;
            }
            SecondaryAnim = null;
            if (!MainHand)
            {
                skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, null);
            }
            else if (mainHand.Item is Weapon && (mainHand.Item as Weapon).weaponType != WeaponType.Bow)
            {
                skeletonAnim.Skeleton.SetAttachment(secondaryHandSlot, null);
            }
        }
        private string secondaryAnim;
        /// <summary>
        /// The change event fires before the field is updated, so a handler that reads
        /// SecondaryAnim during the event still sees the old name.
        /// </summary>
        public string SecondaryAnim
        {
            get
            {
                return secondaryAnim;
            }
            private set
            {
                if(value != secondaryAnim)
                {
                    OnChangeSecondaryAnim(value);
                }
                secondaryAnim = value;
            }
        }
        /// <summary>
        /// Horizontal direction captured when an action starts. Spears use the cursor or target
        /// side, other restrictive actions use the input axis, and free actions use the last faced
        /// direction. FacingDirection reports it, and DoMove uses it to recognise counter-steering.
        /// </summary>
        private int initialDirection;
        /// <summary>
        /// Set once airborne input may accelerate the entity. It is reset whenever the entity is
        /// grounded and whenever a restrictive action starts.
        /// </summary>
        private bool hasReceivedCounterInput;

        private WeaponHandle handWeaponHandle;
        /// <summary>
        /// The grip type behind WeaponHandleChanged. The event fires only when the new value
        /// differs from the stored one.
        /// </summary>
        public WeaponHandle HandWeaponHandle
        {
            get
            {
                return handWeaponHandle;
            }
            private set
            {
                if(value != handWeaponHandle)
                {
                    handWeaponHandle = value;
                    OnChangeWeaponHandle(value);
                }
                handWeaponHandle = value;
            }
        }

        /// <summary>
        /// Goes true for a single frame when Attacking chains into another swing, then false again.
        /// </summary>
        private bool animationExpires = false;
        public override bool AnimationExpires => animationExpires;

        /// <summary>
        /// True while an attack, mining, plowing or watering coroutine runs. WantsControl reports
        /// it, and it blocks CanChangeHandItem, UseItem and ToWater.
        /// </summary>
        private bool acting = false;


        /// <summary>
        /// Hand contents may change only when no action or item use is running and nothing is being
        /// dragged in the menu.
        /// </summary>
        public bool CanChangeHandItem()
        {
            return !acting && !UsingItem && !MenuManager.Instance.DraggingItem;
        }

        /// <summary>
        /// For entities without ai, a dragged block or Misc is previewed in the main hand with the
        /// secondary hand emptied. Any other drag, or no drag at all, restores the menu's current
        /// selection into both hands.
        /// </summary>
        public void DraggingItemOnHand()
        {
            if (ai == null)
            {
                if (MenuManager.Instance.DraggingItem)
                {
                    if (MenuManager.Instance.DraggingItem.Item is Block || MenuManager.Instance.DraggingItem.Item is Misc)
                    {
                        MainHand = MenuManager.Instance.DraggingItem;
                        SecondaryHand = null;
                        return;
                    }
                }
                MainHand = MenuManager.Instance.MainSelectedItem();
                SecondaryHand = MenuManager.Instance.SecondarySelectedItem();
            }           
        }
        /// <summary>
        /// Copies both selected inventory slots from the menu into the hands, running both setters.
        /// </summary>
        public void UpdateItemOnHand()
        {
            MainHand = MenuManager.Instance.MainSelectedItem();
            SecondaryHand = MenuManager.Instance.SecondarySelectedItem();
        }
        /// <summary>
        /// Runs every visible frame for the player. It updates the cursor and the placement or
        /// mining marker for whatever is in the main hand. Any open menu tab hides the
        /// marker and resets the cursor.
        /// </summary>
        public void Refresh()
        {
            // An open menu tab overrides everything else: the cursor is reset and the marker
            // hidden.
            if (MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
            {
                GameManager.Instance.SetCursor(GameManager.CursorType.Default);
                PlaceMark.Hide();
                return;
            }
            if (MainHand && MainHand.Item is Misc)
            {
                Misc misc = MainHand.Item as Misc;
                GameManager.Instance.SetCursor(GameManager.CursorType.Default);
                // The Left and Right keys turn the marker only for items that allow a side change.
                // The chosen side then feeds the flip test here and the placement in PlaceItem.
                if (misc.allowChangeSide)
                {
                    if (entity.Input.GetKeyDown("Left"))
                    {
                        PlaceMark.SetSide(SideDirection.Left);
                    }
                    else if (entity.Input.GetKeyDown("Right"))
                    {
                        PlaceMark.SetSide(SideDirection.Right);
                    }
                }
                if (Utils.IsMouseOnScreen())
                {
                    ChunkBlock cb = Region.Instance.GetChunkBlock();

                    // Over the UI, outside play, or beyond placing reach, the marker is hidden
                    // rather than shown as not allowed.
                    if (PointerOverCanvas.over || GameManager.Instance.State != GameState.Playing || !AllowedDistanceFromHands())
                    {
                        PlaceMark.Hide();
                        return;
                    }

                    // The marked-block layout is mirrored when the item allows flipping and the
                    // marker faces away from its default side. The checks run in order: marked
                    // blocks, needed blocks (where -1 means failure), then a blocked cell. Each
                    // failure marks the place as not allowed and ends the frame's update.
                    bool check = cb.chunk.CheckMarkedBlocks(misc.markedBlocks, cb.x, cb.y, misc.flipMarkedBlock && PlaceMark.Side != misc.defaultSide, null);
                    if (!check)
                    {
                        PlaceMark.SetPlace(false);
                        return;
                    }

                    int checkNeededBlocks = cb.chunk.CheckNeededBlocks(misc.neededBlocks, cb.x, cb.y, misc.flipMarkedBlock && PlaceMark.Side != misc.defaultSide);
                    if (checkNeededBlocks == -1)
                    {
                        PlaceMark.SetPlace(false);
                        return;
                    }

                    if (Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                    {
                        PlaceMark.SetPlace(false);
                        return;
                    }

                    // Flags are allowed only outside a map, where the region allows cities and no
                    // city is nearby. Stockpiles are allowed only outside a map, on a chunk that
                    // belongs to a city. Any other category passes.
                    switch (MainHand.Item.Category)
                    {
                        case Category.Flag:
                            if (Region.Instance.map == null && Region.Instance.allowCity && !CityManager.Instance.HaveCityNearby(cb.chunk))
                            {
                                PlaceMark.SetPlace(true);
                            }
                            else
                            {
                                PlaceMark.SetPlace(false);
                            }
                            break;
                        case Category.Stockpile:
                            if (Region.Instance.map == null && cb.chunk.City != null)
                            {
                                PlaceMark.SetPlace(true);
                            }
                            else
                            {
                                PlaceMark.SetPlace(false);
                            }
                            break;
                        default:
                            PlaceMark.SetPlace(true);
                            break;
                    }
                }
                else
                {
                    PlaceMark.Hide();
                }
            }
            else if (MainHand && MainHand.Item is Block)
            {
                if (Utils.IsMouseOnScreen())
                {
                    GameManager.Instance.SetCursor(GameManager.CursorType.Default);
                    ChunkBlock cb = Region.Instance.GetChunkBlock();

                    if (PointerOverCanvas.over || GameManager.Instance.State != GameState.Playing || !AllowedDistanceFromHands())
                    {
                        PlaceMark.Hide();
                        return;
                    }

                    // The front layer must accept a block, the cell must lie outside every bound,
                    // and it must be unblocked for the marker to show allowed.
                    if (cb.chunk.CanPlaceBlock(cb.x, cb.y, false))
                    {
                        if (GameManager.Instance.IsInsideAnyBound(cb.chunk, cb.x, cb.y))
                        {
                            PlaceMark.SetPlace(false);
                        }
                        else
                        {
                            if (Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                            {
                                PlaceMark.SetPlace(false);
                            }
                            else
                            {
                                PlaceMark.SetPlace(true);
                            }
                        }
                    }
                    else
                    {
                        PlaceMark.SetPlace(false);
                    }
                }
                else
                {
                    PlaceMark.Hide();
                }
            }
            else if (MainHand && MainHand.Item is ToolItem)
            {
                if (Utils.IsMouseOnScreen())
                {
                    ChunkBlock cb = Region.Instance.GetChunkBlock();

                    // With no chunk under the cursor, the marker is left as it was for this frame.
                    if(!cb.chunk)
                    {
                        return;
                    }

                    BlockID frontBlock = Region.Instance.GetBlock(cb.chunk, cb.x, cb.y, false); // Foreground block at mouse position
                    BlockID backBlock = Region.Instance.GetBlock(cb.chunk, cb.x, cb.y, true); // Background block at mouse position
                    BlockItemMarked registeredBlock = Region.Instance.GetRegisteredBlock(cb.chunk, cb.x, cb.y);

                    bool checkFR = false;
                    bool checkBK = false;

                    switch ((MainHand.Item as ToolItem).toolType)
                    {
                        case ToolType.Pickaxe:
                            // Breakability is looked up only for non-empty cells. An
                            // indestructible front cell then cancels both flags, so such a cell
                            // falls through to the unallowed colour.
                            if (frontBlock > 0)
                            {
                                checkFR = ItemDatabase.Instance.GetItem<Block>((int)frontBlock).breakableByPickaxe;
                            }
                            if (backBlock > 0)
                            {
                                checkBK = ItemDatabase.Instance.GetItem<Block>((int)backBlock).breakableByPickaxe;
                            }
                            if (cb.chunk.IsIndestructibleBlock(cb.x, cb.y, false))
                            {
                                checkFR = false;
                                checkBK = false;
                            }

                            // The branches run in order. UI, game state or mining reach hides the
                            // marker. A pickaxe-breakable world item hides the marker but flags it
                            // visible, with the pickaxe cursor. An empty cell hides the marker. A
                            // breakable block shows the unallowed colour when blocked, otherwise
                            // the foreground or background colour depending on whether a front
                            // block exists. Anything else shows the unallowed colour.
                            if (PointerOverCanvas.over || GameManager.Instance.State != GameState.Playing || !AllowedMiningDistanceFromHands())
                            {
                                PlaceMark.Hide();
                                return;
                            }
                            else if (registeredBlock.worldItem && AllowedMiningType() && registeredBlock.worldItem.misc.breakableByPickaxe)
                            {
                                PlaceMark.Hide();
                                GameManager.Instance.SetCursor(GameManager.CursorType.Pickaxe);
                                PlaceMark.FlagAsVisible();
                            }
                            else if (frontBlock == 0 && backBlock == 0)
                            {
                                PlaceMark.Hide();
                                return;
                            }
                            else if (checkFR || checkBK)
                            {
                                if (Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                                {
                                    placeMark.SetPlace(PlaceMark.unallowedBlockColor);
                                }
                                else
                                {
                                    if (frontBlock > 0)
                                    {
                                        placeMark.SetPlace(PlaceMark.foregroundMarkColor);
                                    }
                                    else
                                    {
                                        placeMark.SetPlace(PlaceMark.backgroundMarkColor);
                                    }
                                }
                                GameManager.Instance.SetCursor(GameManager.CursorType.Pickaxe);
                            }
                            else
                            {
                                placeMark.SetPlace(PlaceMark.unallowedBlockColor);
                                GameManager.Instance.SetCursor(GameManager.CursorType.Pickaxe);
                            }
                            break;
                        // The axe case mirrors the pickaxe case with breakableByAxe and the axe
                        // cursor, but has no indestructible test.
                        case ToolType.Axe:
                            if (frontBlock > 0)
                            {
                                checkFR = ItemDatabase.Instance.GetItem<Block>((int)frontBlock).breakableByAxe;
                            }
                            if (backBlock > 0)
                            {
                                checkBK = ItemDatabase.Instance.GetItem<Block>((int)backBlock).breakableByAxe;
                            }
                            if (registeredBlock.worldItem && registeredBlock.worldItem.misc.breakableByAxe)
                            {
                                PlaceMark.Hide();
                                GameManager.Instance.SetCursor(GameManager.CursorType.Axe);
                                PlaceMark.FlagAsVisible();
                            }

                            if (PointerOverCanvas.over || GameManager.Instance.State != GameState.Playing || !AllowedMiningDistanceFromHands())
                            {
                                PlaceMark.Hide();
                                return;
                            }
                            else if (registeredBlock.worldItem && AllowedMiningType() && registeredBlock.worldItem.misc.breakableByAxe)
                            {
                                PlaceMark.Hide();
                                GameManager.Instance.SetCursor(GameManager.CursorType.Axe);
                                PlaceMark.FlagAsVisible();
                            }
                            else if (frontBlock == 0 && backBlock == 0)
                            {
                                PlaceMark.Hide();
                                return;
                            }
                            else if (checkFR || checkBK)
                            {
                                if (Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                                {
                                    placeMark.SetPlace(PlaceMark.unallowedBlockColor);
                                }
                                else
                                {
                                    if (frontBlock > 0)
                                    {
                                        placeMark.SetPlace(PlaceMark.foregroundMarkColor);
                                    }
                                    else
                                    {
                                        placeMark.SetPlace(PlaceMark.backgroundMarkColor);
                                    }
                                }
                                GameManager.Instance.SetCursor(GameManager.CursorType.Axe);
                            }
                            else
                            {
                                placeMark.SetPlace(PlaceMark.unallowedBlockColor);
                                GameManager.Instance.SetCursor(GameManager.CursorType.Axe);
                            }
                            break;
                        default:
                            PlaceMark.Hide();
                            break;
                    }
                }
                else
                {
                    PlaceMark.Hide();
                }
            }
            else
            {
                PlaceMark.Hide();
            }
        }
        /// <summary>
        /// True from the start of DoUseItem until its end, or until OnLoseControl or OnBackStep
        /// cancels it.
        /// </summary>
        public bool UsingItem
        {
            get;
            private set;
        }
        private bool wantUseItem;
        private Entity useItemEntity;
        private ItemStack useItemStack;
        private ActionEventArgs actionEventArgs;
        private WeaponHandleEventArgs handleEventArgs;
        /// <summary>
        /// Only queues the use, and only when no action is running. WantsFreeMovement returns true
        /// as soon as wantUseItem is set, and DoFreeMovement then starts the coroutine.
        /// </summary>
        public void UseItem(Entity entity, ItemStack itemStack)
        {
            if(!acting)
            {
                wantUseItem = true;
                useItemEntity = entity;
                useItemStack = itemStack;
            }
        }
        private void StartUsingItem()
        {
            useItemCoroutine = DoUseItem();
            StartCoroutine(useItemCoroutine);
        }
        /// <summary>
        /// Plays the eat or drink sequence for the queued stack. The effect is applied and one unit
        /// removed at the action time, and the rest of the duration still holds UsingItem true.
        /// Consumable types other than Food and Drink skip straight to the redraw.
        /// </summary>
        private IEnumerator DoUseItem()
        {
            wantUseItem = false;
            UsingItem = true;

            Consumable.ConsumableType type = (useItemStack.Item as Consumable).type;
            switch (type)
            {
                case Consumable.ConsumableType.Food:
                    OnActing("eat", 1);
                    // The bran particles, when assigned, are activated with the entity's last
                    // faced direction.
                    if(bran)
                    {
                        bran.Activate(entity.LastFacedDirection);
                    }
                    AudioManager.Instance.SpawnAndPlay(eatingSound, transform, false);
                    
                    yield return new WaitForSeconds(eatActionTime);

                    (useItemStack.Item as Consumable).Use(useItemEntity);
                    useItemStack.Quantity--;

                    yield return new WaitForSeconds(eatDuration - eatActionTime);
                    
                    break;
                case Consumable.ConsumableType.Drink:
                    OnActing("drink", 1);
                    // The drinking sound is spawned now, starts 0.45 s later, and is stopped once
                    // the drink takes effect.
                    SFX sound = AudioManager.Instance.Spawn(drinkingSound, transform, false);
                    sound.PlayDelayed(0.45f);
                    
                    yield return new WaitForSeconds(drinkActionTime);

                    (useItemStack.Item as Consumable).Use(useItemEntity);
                    useItemStack.Quantity--;

                    sound.Stop();
                    
                    yield return new WaitForSeconds(drinkDuration - drinkActionTime);
                    
                    break;
            }

            // The hand is redrawn because the use has changed the quantity of the stack in hand.
            UpdateMainHand();
            UpdateSecondHand();

            UsingItem = false;
            useItemCoroutine = null;
        }
        /// <summary>
        /// Restarts the swing coroutine on each call, stopping any swing still running.
        /// </summary>
        private void Attack(bool isMainHand)
        {
            if(attackCoroutine != null)
            {
                StopCoroutine(attackCoroutine);
            }
            attackCoroutine = Attacking(isMainHand);
            StartCoroutine(attackCoroutine);
        }
        /// <summary>
        /// Ignored while already mining, so repeated calls during a run do not restart it. Plow
        /// follows the same rule with Plowing.
        /// </summary>
        private void Mine()
        {
            if(!Mining)
            {
                if (mineCoroutine != null)
                {
                    StopCoroutine(mineCoroutine);
                }
                mineCoroutine = DoMining();
                StartCoroutine(mineCoroutine);
            }
        }
        private void Plow()
        {
            if (!Plowing)
            {
                if (plowingCoroutine != null)
                {
                    StopCoroutine(plowingCoroutine);
                }
                plowingCoroutine = DoPlowing();
                StartCoroutine(plowingCoroutine);
            }
        }
        /// <summary>
        /// Watering needs no running action and the cursor within placing reach.
        /// </summary>
        private void ToWater()
        {
            if (!acting && AllowedDistanceFromHands())
            {
                if (wateringCoroutine != null)
                {
                    StopCoroutine(wateringCoroutine);
                }
                wateringCoroutine = DoWatering();
                StartCoroutine(wateringCoroutine);
            }
        }
        /// <summary>
        /// Returns false with an empty main hand and true for any non-tool. For a tool, a cursor
        /// cell without a registered world item is allowed, and a Flag world item on a city chunk
        /// is refused. Otherwise the world item must be breakable by the held pickaxe or axe, so
        /// any other tool is refused on a world item.
        /// </summary>
        public bool AllowedMiningType()
        {
            if (MainHand)
            {
                ChunkBlock cb = Region.Instance.GetChunkBlock();
                BlockItemMarked registeredBlock = Region.Instance.GetRegisteredBlock(cb.chunk, cb.x, cb.y);
                if (MainHand.Item is ToolItem)
                {
                    if (!registeredBlock.worldItem)
                    {
                        return true;
                    }
                    Category cat = registeredBlock.worldItem.misc.Category;
                    if (cat == Category.Flag && cb.chunk.City != null)
                    {
                        return false;
                    }
                    if ((((MainHand.Item as ToolItem).toolType == ToolType.Pickaxe && registeredBlock.worldItem.misc.breakableByPickaxe) || ((MainHand.Item as ToolItem).toolType == ToolType.Axe && registeredBlock.worldItem.misc.breakableByAxe)))
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            }
            return false;
        }
        public bool AllowedMiningDistanceFromHands()
        {
            return entity.CheckAllowedDistance(maxBlocksToMine);
        }
        /// <summary>
        /// Checks run in order: reach, a closed menu, no bound for the front layer (the back layer
        /// may go inside bounds), then CanPlaceBlock. With a map, the block is written through the
        /// map at the planet position. The exception is special terrain whose cell has no map data,
        /// where the chunk is written directly.
        /// </summary>
        private void PlaceBlock(bool isBack)
        {
            if (!AllowedDistanceFromHands())
            {
                return;
            }
            if(MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
            {
                return;
            }
            ChunkBlock cb = Region.Instance.GetChunkBlock();

            if (!isBack)
            {
                bool inBounds = GameManager.Instance.IsInsideAnyBound(cb.chunk, cb.x, cb.y);
                if (inBounds)
                {
                    return;
                }
            }
            bool b = cb.chunk.CanPlaceBlock(cb.x, cb.y, isBack);
            if (b)
            {
                MapBlockData map;
                if (Region.Instance.map != null && (Region.Instance.MapType != Map.MapType.SpecialTerrain || Region.Instance.TryGetMapBlockData(cb.chunk, cb.x, cb.y, out map)))
                {
                    if (!isBack)
                    {
                        Region.Instance.map.SetFrontBlock((ushort)(MainHand.Item as Block).id, Region.Instance.GetPlanetPosition(cb.chunk, cb.x, cb.y), true, false, false);
                    }
                    else
                    {
                        Region.Instance.map.SetBackBlock((ushort)(MainHand.Item as Block).id, Region.Instance.GetPlanetPosition(cb.chunk, cb.x, cb.y), true, false, false);
                    }
                }
                else
                {
                    cb.chunk.SetBlock(cb.x, cb.y, (BlockID)(MainHand.Item as Block).id, isBack, false, true);
                }
                // Each placement spends one block, and an emptied stack is re-read from the menu a
                // frame later.
                MainHand.Quantity -= 1;

                if (MainHand.Quantity == 0)
                {
                    StartCoroutine(UpdateItemOnHandDelayed());
                }
            }
        }

        /// <summary>
        /// Places the held Misc at the cursor on the marker's side, through the map when the cell
        /// has map data and on the chunk otherwise. When inAux is set and this is the last item,
        /// HandBack starts before the decrement. Both it and the delayed refresh then run; at frame
        /// times under 0.05 s HandBack lands last, leaving AuxMainHand in hand.
        /// </summary>
        private void PlaceItem()
        {
            if (!AllowedDistanceFromHands())
            {
                return;
            }
            if (MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
            {
                return;
            }
            ChunkBlock cb = Region.Instance.GetChunkBlock();

            MapBlockData map;
            if (Region.Instance.map != null && Region.Instance.TryGetMapBlockData(cb.chunk, cb.x, cb.y, out map))
            {
                bool b = Region.Instance.map.SetItem(MainHand.Item as Misc, cb.chunk, cb.x, cb.y, PlaceMark.Side);

                if (b)
                {
                    if (inAux && MainHand.Quantity == 1)
                    {
                        StartCoroutine(HandBack());
                    }
                    MainHand.Quantity -= 1;
                    if (MainHand.Quantity == 0)
                    {
                        StartCoroutine(UpdateItemOnHandDelayed());
                    }
                }
            }
            else
            {
                bool b = cb.chunk.SetItem(cb.x, cb.y, MainHand.Item as Misc, true, PlaceMark.Side, true, true, true);

                if (b)
                {
                    if (inAux && MainHand.Quantity == 1)
                    {
                        StartCoroutine(HandBack());
                    }
                    MainHand.Quantity -= 1;
                    if (MainHand.Quantity == 0)
                    {
                        StartCoroutine(UpdateItemOnHandDelayed());
                    }
                }
            }
        }
        /// <summary>
        /// Waits one frame, then reloads both hands from the menu selection.
        /// </summary>
        private IEnumerator UpdateItemOnHandDelayed()
        {
            yield return null;
            UpdateItemOnHand();
        }

        /// <summary>
        /// After 0.05 s, swaps AuxMainHand back into the main hand and leaves aux mode.
        /// </summary>
        private IEnumerator HandBack()
        {
            yield return new WaitForSeconds(0.05f);
            MainHand = AuxMainHand;
            inAux = false;
        }
        /// <summary>
        /// Runs one or more swings timed by currentActionInfo. Each wait runs up to the next action
        /// event, fires every event whose time has been reached, and after the last event waits out
        /// the rest of the swing. This relies on actionEvents being in ascending time order. With
        /// time 0.6 and events at 0.2 and 0.4, it waits 0.2, fires the first, waits 0.2, fires the
        /// second, then waits 0.2 more.
        /// </summary>
        private IEnumerator Attacking(bool isMainHand)
        {
            acting = true;
            float totalTime = 0;
            float waitTime = currentActionInfo.time;
            int currentActionEvent = 0;
            bool keepAttacking = true;
            if(currentActionInfo.actionEvents.Count > 0)
            {
                waitTime = currentActionInfo.actionEvents[0].time;
            }else
            {
                waitTime = currentActionInfo.time;
            }
            do
            {
                yield return new WaitForSeconds(waitTime);
                
                totalTime += waitTime;
                while(currentActionEvent < currentActionInfo.actionEvents.Count && currentActionInfo.actionEvents[currentActionEvent].time <= totalTime)
                {
                    currentActionInfo.actionEvents[currentActionEvent].DoAction(isMainHand);
                    currentActionEvent++;
                }
                if(currentActionEvent < currentActionInfo.actionEvents.Count)
                {
                    waitTime = currentActionInfo.actionEvents[currentActionEvent].time - totalTime;
                }else
                {
                    if(totalTime < currentActionInfo.time)
                    {
                        waitTime = currentActionInfo.time - totalTime;
                    }else
                    {
                        // At the end of a swing, holding the main button with a non-bow weapon
                        // whose action is off cooldown chains another swing. animationExpires
                        // pulses for one frame and the timeline restarts from zero.
                        if (entity.Input.MainHandButton && MainHand != null && MainHand.Item is Weapon && !currentActionInfo.InCooldown && (MainHand.Item as Weapon).weaponType != WeaponType.Bow)
                        {
                            animationExpires = true;
                            yield return null;
                            animationExpires = false;
                            totalTime = 0;
                            if (currentActionInfo.actionEvents.Count > 0)
                            {
                                waitTime = currentActionInfo.actionEvents[0].time;
                                currentActionEvent = 0;
                            }
                            else
                            {
                                waitTime = currentActionInfo.time;
                            }
                        }
                        else
                        {
                            keepAttacking = false;
                        }
                    }
                }
            }
            while(keepAttacking);
            acting = false;
        }
        /// <summary>
        /// Repeats mining swings on the layer chosen by the button: the main button mines the front
        /// layer, otherwise the back. Each swing raises Acting, spawns particles at particlesTime,
        /// damages the block with the tool's strength at actionTime, then waits out the full time.
        /// With time 0.8, actionTime 0.5 and particlesTime 0.2, particles appear at 0.2 s, damage
        /// lands at 0.5 s and the next decision comes at 0.8 s.
        /// </summary>
        private IEnumerator DoMining()
        {
            acting = true;
            Mining = true;
            bool isBack = !entity.Input.MainHandButton;
            bool keepMining = true;
            do
            {
                OnActing(currentActionInfo.animationName, currentActionInfo.animationSpeed);
                // The target cell is fixed at the start of the swing, so moving the cursor during
                // the swing does not redirect the hit.
                ChunkBlock cb = Region.Instance.GetChunkBlock();

                yield return new WaitForSeconds((currentActionInfo as ToolInfo).particlesTime);

                cb.chunk.SpawnBlockOrItemParticleAndSound(cb.x, cb.y, isBack, true, false);

                yield return new WaitForSeconds((currentActionInfo as ToolInfo).actionTime - (currentActionInfo as ToolInfo).particlesTime);

                // Ore and its hit sound are read before DamageBlock runs. The sound plays only
                // when DamageBlock reports a mine and the cell had ore.
                bool hasOreAtPosition = cb.chunk.GetOre(cb.x, cb.y) > 0;
                SFX sound = null;
                if (hasOreAtPosition)
                {
                    ushort block = cb.chunk.GetBlock(cb.x, cb.y);
                    if (block > 0)
                    {
                        sound = ItemDatabase.Instance.GetItem<Block>(block).hitSound;
                    }
                }

                bool doesMine = cb.chunk.DamageBlock((MainHand.Item as ToolItem).strength, cb.x, cb.y, FacingDirection, isBack, true, true);
                if (doesMine && hasOreAtPosition && sound)
                {
                    cb.chunk.SpawnSoundAtBlockPosition(cb.x, cb.y, sound);
                }

                yield return new WaitForSeconds(currentActionInfo.time - (currentActionInfo as ToolInfo).actionTime);

                // Continuing needs a tool still in hand, mining reach and an allowed target. The
                // main button re-targets the front layer and the secondary button the back layer.
                // The run stops on released buttons, an empty layer, an indestructible front cell,
                // a block the tool cannot break, or a blocked cell.
                cb = Region.Instance.GetChunkBlock();
                if (MainHand != null && MainHand.Item is ToolItem && AllowedMiningDistanceFromHands() && AllowedMiningType())
                {
                    if (entity.Input.MainHandButton && Region.Instance.HasSomething(false) && !cb.chunk.IsIndestructibleBlock(cb.x, cb.y, false))
                    {
                        isBack = false;
                        BlockID b = Region.Instance.GetBlock(cb.chunk, cb.x, cb.y, isBack);
                        if ((int)b > 0)
                        {
                            Block block = ItemDatabase.Instance.GetItem<Block>((int)b);
                            switch ((MainHand.Item as ToolItem).toolType)
                            {
                                case ToolType.Pickaxe:
                                    if (!block.breakableByPickaxe || Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                                    {
                                        keepMining = false;
                                    }
                                    break;
                                case ToolType.Axe:
                                    if (!block.breakableByAxe || Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                                    {
                                        keepMining = false;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            keepMining = false;
                        }
                    }
                    else if (entity.Input.SecondaryHandButton && Region.Instance.HasSomething(true) && !cb.chunk.IsIndestructibleBlock(cb.x, cb.y, false))
                    {
                        isBack = true;
                        BlockID b = Region.Instance.GetBlock(cb.chunk, cb.x, cb.y, isBack);
                        if ((int)b > 0)
                        {
                            Block block = ItemDatabase.Instance.GetItem<Block>((int)b);
                            switch ((MainHand.Item as ToolItem).toolType)
                            {
                                case ToolType.Pickaxe:
                                    if (!block.breakableByPickaxe || Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                                    {
                                        keepMining = false;
                                    }
                                    break;
                                case ToolType.Axe:
                                    if (!block.breakableByAxe || Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                                    {
                                        keepMining = false;
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            keepMining = false;
                        }
                    }
                    else
                    {
                        keepMining = false;
                    }
                }
                else
                {
                    keepMining = false;
                }
            }
            while (keepMining);
            Mining = false;
            acting = false;
        }

        /// <summary>
        /// Only holds acting and Watering for the tool's actionTime; no block is changed here.
        /// </summary>
        private IEnumerator DoWatering()
        {
            acting = true;
            Watering = true;

            yield return new WaitForSeconds((currentActionInfo as ToolInfo).actionTime);

            Watering = false;
            acting = false;
        }

        /// <summary>
        /// Plows cycle by cycle, raising StartActing once up front and StopActing at the end. Each
        /// cycle fixes the cursor cell, waits until actionTime, turns that cell to plowed dirt if
        /// it is good for plowing, then waits out the full time. The run continues while the main
        /// button is held, a tool is in hand, the cursor is in mining reach and the cell under it
        /// is still good for plowing.
        /// </summary>
        private IEnumerator DoPlowing()
        {
            acting = true;
            Plowing = true;
            bool keepPlowing = true;

            OnStartActing(currentActionInfo.animationName, currentActionInfo.animationSpeed);
            do
            {
                ChunkBlock cb = Region.Instance.GetChunkBlock();

                yield return new WaitForSeconds((currentActionInfo as ToolInfo).particlesTime);
                
                yield return new WaitForSeconds((currentActionInfo as ToolInfo).actionTime - (currentActionInfo as ToolInfo).particlesTime);

                if (Region.Instance.IsGoodForPlowing(cb))
                {
                    Region.Instance.SetCoverage(cb.chunk, cb.x, cb.y, CoverageID.PlowedDirt);
                }

                yield return new WaitForSeconds(currentActionInfo.time - (currentActionInfo as ToolInfo).actionTime);

                if (MainHand != null && MainHand.Item is ToolItem && AllowedMiningDistanceFromHands())
                {
                    if (entity.Input.MainHandButton)
                    {
                        if (!Region.Instance.IsGoodForPlowing())
                        {
                            keepPlowing = false;
                        }
                    }
                    else
                    {
                        keepPlowing = false;
                    }
                }
                else
                {
                    keepPlowing = false;
                }
            }
            while (keepPlowing);
            Plowing = false;
            acting = false;
            OnStopActing();
        }

        public bool AllowedDistanceFromHands()
        {
            return entity.CheckAllowedDistance(maxBlocksToPlace);
        }

        /// <summary>
        /// Starts a movement-locking action and resets counter-input, so airborne acceleration in
        /// DoMove waits for fresh input. Only weapons and the watering can start anything here;
        /// other tools do nothing.
        /// </summary>
        public void DoRestritiveMovement()
        {
            if (UsingItem)
            {
                return;
            }
            if (HandWeaponHandle == WeaponHandle.Spear)
            {
                // Spears face the side of the cursor for the player, or of the AI's target
                // otherwise. An equal x position counts as facing right.
                if ((ai == null && BlockRaycast.GetWorldCoordinates().x < entity.TargetablePosition.x) || (ai != null && ai.Target.TargetablePosition.x < entity.TargetablePosition.x))
                {
                    initialDirection = -1;
                }
                else
                {
                    initialDirection = 1;
                }
            }
            else
            {
                initialDirection = entity.Input.HorizontalAxisDigital;
            }
            hasReceivedCounterInput = false;
            if (entity.Input.MainHandButton && MainHand != null)
            {
                if (MainHand.Item is Weapon)
                {
                    Attack(true);
                }
                else if (MainHand.Item is ToolItem)
                {
                    if ((MainHand.Item as ToolItem).toolType == ToolType.WateringCan)
                    {
                        ToWater();
                    }
                }
            }
        }

        /// <summary>
        /// Starts an action that leaves movement free. A queued item use takes over the pass, and
        /// during an item use nothing else starts. Otherwise the held item decides: a bow shot when
        /// reloaded, a front or back block by button, a Misc placement, or mining or plowing for
        /// tools.
        /// </summary>
        public void DoFreeMovement()
        {
            initialDirection = entity.LastFacedDirection;
            if (MainHand != null && MainHand.Item is Consumable)
            {
                // ItemStack.Use runs on the entity on each pass while a consumable is in the main
                // hand, before the queued-use check.
                MainHand.Use(entity);
            }
            if (wantUseItem)
            {
                StartUsingItem();
                return;
            }
            if (UsingItem)
            {
                return;
            }
            if (MainHand != null)
            {
                if (MainHand.Item is Weapon && (MainHand.Item as Weapon).weaponType == WeaponType.Bow)
                {
                    if (BowReloaded)
                    {
                        StartCoroutine(BowAttack());
                    }
                }
                else if (MainHand.Item is Block)
                {
                    if (entity.Input.MainHandButton)
                    {
                        PlaceBlock(false);
                    }
                    else if (entity.Input.SecondaryHandButton)
                    {
                        PlaceBlock(true);
                    }
                }
                else if (MainHand.Item is Misc && entity.Input.MainHandButton)
                {
                    PlaceItem();
                }
                else if (MainHand.Item is ToolItem)
                {
                    if (entity.Input.MainHandButton || entity.Input.SecondaryHandButton)
                    {
                        switch ((MainHand.Item as ToolItem).toolType)
                        {
                            case ToolType.Pickaxe:
                            case ToolType.Axe:
                                Mine();
                                break;
                            case ToolType.Hoe:
                                Plow();
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the entity horizontally while an action holds control. Velocity first decays by
        /// velocity × 5 × deltaTime, clamped at zero so it cannot reverse: at 4 units/s and 0.02 s
        /// it drops by 0.4 to 3.6. Input acceleration applies only once hasReceivedCounterInput is
        /// set, which happens only while airborne, so on the ground the entity just slides to a
        /// stop.
        /// </summary>
        public override void DoMove()
        {    
            float brakeFactor = 5;

            if (entity.Grounded)
            {
                hasReceivedCounterInput = false;
            }
            else
            {
                if (!hasReceivedCounterInput)
                {
                    // Airborne input is accepted once there is no initial direction, the input
                    // steers against it, or horizontal speed has fallen to maxSpeed or below.
                    if (initialDirection == 0 || entity.Input.HorizontalAxisDigital == -initialDirection || Mathf.Abs(entity.Velocity.x) <= maxSpeed)
                    {
                        hasReceivedCounterInput = true;
                    }
                }
            }
           
            if (entity.Velocity.x > 0)
            {
                entity.AddVelocity(-entity.Velocity.x * brakeFactor * Time.deltaTime, 0);
                if (entity.Velocity.x < 0)
                {
                    entity.SetVelocityX(0);
                }
            }
            else if (entity.Velocity.x < 0)
            {
                entity.AddVelocity(-entity.Velocity.x * brakeFactor * Time.deltaTime, 0);

                if (entity.Velocity.x > 0)
                {
                    entity.SetVelocityX(0);
                }
            }

            if (hasReceivedCounterInput)
            {
                float toAdd = entity.Input.HorizontalAxisDigital * acceleration * Time.deltaTime;
                // Crossing maxSpeed snaps to it: at velocity 2.8, maxSpeed 3 and an addition of
                // 0.5, the velocity becomes 3 rather than 3.3.
                if (entity.Velocity.x + toAdd > maxSpeed && entity.Velocity.x < maxSpeed)
                {
                    entity.SetVelocityX(maxSpeed);
                }
                else if (entity.Velocity.x + toAdd < -maxSpeed && entity.Velocity.x > -maxSpeed)
                {
                    entity.SetVelocityX(-maxSpeed);
                }
                else
                {
                    entity.AddVelocity(toAdd, 0);
                }
            }

            entity.Translate(entity.Velocity.x * Time.deltaTime, 0, false);
        }
        /// <summary>
        /// When another controller takes over, cancels the attack, mining, plowing and item-use
        /// coroutines, clears their flags and any queued use, and switches every hitbox off.
        /// </summary>
        public override void OnLoseControl(EntityController forController)
        {
            if(attackCoroutine != null)
            {
                StopCoroutine(attackCoroutine);
            }
            if(mineCoroutine != null)
            {
                StopCoroutine(mineCoroutine);
            }
            if(plowingCoroutine != null)
            {
                StopCoroutine(plowingCoroutine);
            }
            if(useItemCoroutine != null)
            {
                StopCoroutine(useItemCoroutine);
            }
            acting = false;
            Mining = false;
            Plowing = false;
            UsingItem = false;
            wantUseItem = false;
            for (int i = 0; i < hitboxes.Length; i++)
            {
                hitboxes[i].Deactivate();
            }
        }
        /// <summary>
        /// True from the moment an arrow is nocked until it is released or the main hand changes.
        /// </summary>
        public bool HoldingBow
        {
            get;
            private set;
        }
        /// <summary>
        /// Starts true, and is false from nocking until bow.time after the shot, so DoFreeMovement
        /// does not start another draw in between. Switching the main hand sets it true again.
        /// </summary>
        public bool BowReloaded
        {
            get;
            private set;
        } = true;

        private void OnStartHoldingBow(string animationName)
        {
            AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.bowPull, transform, new Vector2(0, 1.5f), false);
            BowReloaded = false;
            HoldingBow = true;
            if (StartHoldingBow != null)
            {
                actionEventArgs.UpdateArgs(animationName, 1);
                StartHoldingBow(this, actionEventArgs);
            }
        }
        private void OnReleaseBow(string animationName)
        {
            AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.bowRelease, transform, new Vector2(0, 1.5f), false);
            HoldingBow = false;
            if (ReleaseBow != null)
            {
                actionEventArgs.UpdateArgs(animationName, 1);
                ReleaseBow(this, actionEventArgs);
            }
        }
        private IEnumerator BowAttack()
        {
            OnStartHoldingBow(bow.prepAnimationName);

            // The arrow comes from the secondary hand's Ammo prefab, is parented to arrowHold, and
            // is offset by the negated handPosition. A handPosition at (0.3, 0, 0) puts the arrow
            // at (-0.3, 0, 0), which brings that point onto the hold origin when no rotation
            // applies.
            arrow = Instantiate((secondaryHand.Item as Ammo).prefab).GetComponent<Arrow>();
            Arrow nockedArrow = arrow;
            // The arrow's hitbox is credited to this entity.
            arrow.hitBox.entity = entity;
            Vector3 arrowHandPos = arrow.handPosition.localPosition * -1;
            arrow.transform.SetParent(arrowHold.transform);
            arrow.transform.localScale = Vector3.one;
            arrow.transform.localPosition = arrowHandPos;
            arrow.transform.localRotation = arrow.handPosition.localRotation;

            // The draw lasts at least prepTime, and after that until the main button is released.
            yield return new WaitForSeconds(bow.prepTime);


            while (entity.Input.MainHandButton)
            {
                yield return null;
            }

            // A main-hand switch during the draw destroys the arrow, so the shot is abandoned
            // here.
            if (!arrow || arrow != nockedArrow)
            {
                yield break;
            }

            OnReleaseBow(bow.animationName);

            // Firing consumes one unit of ammo and runs the bow's ActionInfo through Attack. The
            // reload completes after bow.time.
            arrow.Fire(mainHand.Item as Weapon, entity);
            arrow = null;
            secondaryHand.Quantity -= 1;
            Attack(true);

            yield return new WaitForSeconds(bow.time);

            BowReloaded = true;
        }

        /// <summary>
        /// Each raiser first checks for subscribers, then updates an event-args object created in
        /// Init and passes it with this Hands as sender. None of them may raise to a subscriber
        /// before Init has run.
        /// </summary>
        private void OnChangeWeaponHandle(WeaponHandle weaponHandle)
        {
            if (WeaponHandleChanged != null)
            {
                handleEventArgs.UpdateArgs(weaponHandle);
                WeaponHandleChanged(this, handleEventArgs);
            }
        }
        private void OnChangeSecondaryAnim(string animationName)
        {
            if (SecondaryAnimChanged != null)
            {
                actionEventArgs.UpdateArgs(animationName, 1);
                SecondaryAnimChanged(this, actionEventArgs);
            }
        }
        private void OnActing(string animationName, float animationSpeed)
        {
            if (Acting != null)
            {
                actionEventArgs.UpdateArgs(animationName, animationSpeed);
                Acting(this, actionEventArgs);
            }
        }
        /// <summary>
        /// StartActing and StopActing use plain delegates and pass the name and speed directly,
        /// with no args object.
        /// </summary>
        private void OnStartActing(string animationName, float animationSpeed)
        {
            if (StartActing != null)
            {
                StartActing(animationName, animationSpeed);
            }
        }
        public void OnStopActing()
        {
            if (StopActing != null)
            {
                StopActing();
            }
        }
        private void OnMainHandChanged()
        {
            if (MainHandChanged != null)
            {
                MainHandChanged(this, System.EventArgs.Empty);
            }
        }
        /// <summary>
        /// A back step cancels an item use in progress. Reassigning MainHand to itself then resets
        /// every action flag, redraws the hands and raises MainHandChanged.
        /// </summary>
        public void OnBackStep(object sender, System.EventArgs args)
        {
            if(useItemCoroutine != null)
            {
                StopCoroutine(useItemCoroutine);
                useItemCoroutine = null;
                UsingItem = false;
                wantUseItem = false;
                MainHand = MainHand;
            }
        }
        /// <summary>
        /// Mining and plowing have their own animation states; any other controlling action reports
        /// Attack.
        /// </summary>
        public override AnimationState AnimationState { get {
                if(Mining)
                {
                    return AnimationState.Mine;
                }
                if(Plowing)
                {
                    return AnimationState.Plowing;
                }
                return AnimationState.Attack;
            } }

        public Hands() : base()
        { }

        /// <summary>
        /// Wires the controller to its entity in this order: it builds the reusable event args,
        /// subscribes to damage, death and armor updates, and registers Refresh for the player. It
        /// then initialises action events for the weapon infos and the pickaxe, hooks the back-step
        /// controller if present, and schedules the first hand redraw.
        /// </summary>
        public override EntityController Init(Entity entity)
        {
            base.Init(entity);
            handleEventArgs = new WeaponHandleEventArgs(WeaponHandle.BareHands);
            actionEventArgs = new ActionEventArgs("", 1);
            entity.Damaged += OnDamage;
            entity.Death += OnDeath;
            spineCharacter.ArmorUpdated += OnArmorUpdate;
            if(gameObject.CompareTag(l_player))
            {
                entity.RegisterVisibleRefresh(this);
            }

            greatHammer.InitEvents(this, entity);
            greatSword.InitEvents(this, entity);
            hammer.InitEvents(this, entity);
            sword.InitEvents(this, entity);
            spear.InitEvents(this, entity);
            bow.InitEvents(this, entity);
            pickaxe.InitEvents(this, entity);


            BackStepController c = entity.GetControllerOfType<BackStepController>() as BackStepController;
            if (c != null)
            {
                c.BackStep += OnBackStep;
            }
            StartCoroutine(FirstHandUpdate());
            return this;
        }
        /// <summary>
        /// Two frames after Init, toggling HideMainHand on and off forces both hands to redraw,
        /// because the setter reacts only to changes. The secondary hand is then refreshed once
        /// more.
        /// </summary>
        private IEnumerator FirstHandUpdate()
        {
            yield return null;
            yield return null;
            HideMainHand = true;
            HideMainHand = false;
            UpdateSecondHand();
        }

        public override bool CanHurtWeak { get { return false; } }
        /// <summary>
        /// Only strong hits switch the hitboxes off; the swing coroutine itself keeps running.
        /// </summary>
        public void OnDamage(object sender, DamageInfoEventArgs args)
        {
            if (args.DamageInfo.HitPower == HitPower.Strong)
            {
                for (int i = 0; i < hitboxes.Length; i++)
                {
                    hitboxes[i].Deactivate();
                }
            }
        }
        public void OnDeath(object sender, DamageInfoEventArgs args)
        {
            for (int i = 0; i < hitboxes.Length; i++)
            {
                hitboxes[i].Deactivate();
            }
        }

        /// <summary>
        /// While plowing, the entity faces the cursor side, and a cursor level with the entity
        /// counts as right. Otherwise it keeps the direction captured when the action began.
        /// </summary>
        public override int FacingDirection { get {
                if(Plowing)
                {
                    if (BlockRaycast.GetWorldCoordinates().x < transform.position.x)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
                return initialDirection; } }
        public bool Mining
        {
            get;
            private set;
        }
        public bool Plowing { 
            get; 
            private set; 
        }
        public bool Watering {
            get;
            private set;
        }
        /// <summary>
        /// The controller claims control exactly while an action coroutine has acting set.
        /// </summary>
        public override bool WantsControl { get {
                if (acting)
                {
                    return true;
                }
                return false; } }

        /// <summary>
        /// Gravity stays normal until the swim controller reports chest depth or deeper, then it is
        /// scaled by swimGravity. A default of 20 with swimGravity 0.3 gives 6.
        /// </summary>
        public override float CurrentGravity {
            get {
                if (entity.SwimController.GetDeepness() < LiquidDeepness.Chest)
                {
                    return entity.DefaultGravity;
                }
                return entity.DefaultGravity * (entity.SwimController as SwimController).swimGravity;
            }
        }

        /// <summary>
        /// True when the main-button action should lock movement: a melee weapon that is not
        /// cooling down, or a watering can aimed at a waterable registered block. Bows never lock
        /// movement. Nothing is locked during item use or while a menu tab is open.
        /// </summary>
        public bool WantsRestritiveMovement
        {
            get
            { 
                if(UsingItem || MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
                {
                    return false;
                }
                if (entity.Input.MainHandButton && MainHand != null)
                {
                    if (MainHand.Item is Weapon)
                    {
                        switch ((MainHand.Item as Weapon).weaponType)
                        {
                            // Melee weapons lock movement unless their own ActionInfo is cooling
                            // down.
                            case WeaponType.GreatHammer:
                                if (greatHammer.InCooldown)
                                {
                                    return false;
                                }
                                return true;
                            case WeaponType.GreatSword:
                                if (greatSword.InCooldown)
                                {
                                    return false;
                                }
                                return true;
                            case WeaponType.Hammer:
                                if (hammer.InCooldown)
                                {
                                    return false;
                                }
                                return true;
                            case WeaponType.Sword:
                                if (sword.InCooldown)
                                {
                                    return false;
                                }
                                return true;
                            case WeaponType.Spear:
                                if (spear.InCooldown)
                                {
                                    return false;
                                }
                                return true;
                            case WeaponType.Bow:
                                return false;
                        }
                    }else if (MainHand.Item is ToolItem)
                    {
                        // Tools lock movement only when in mining reach and allowed, with a
                        // front-layer block under an unblocked cursor. Even then only a watering
                        // can over a waterable registered block qualifies, so the pickaxe, axe and
                        // hoe go through WantsFreeMovement instead.
                        if (AllowedMiningDistanceFromHands() && AllowedMiningType() && Region.Instance.HasSomething(false))
                        {
                            ChunkBlock cursorCell = Region.Instance.GetChunkBlock();
                            if (Region.Instance.GetBlocked(cursorCell.chunk, cursorCell.x, cursorCell.y))
                            {
                                return false;
                            }
                            ToolType toolType = (MainHand.Item as ToolItem).toolType;
                            switch (toolType)
                            {
                                case ToolType.WateringCan:
                                    BlockItemMarked registeredBlock = Region.Instance.GetRegisteredBlock(cursorCell.chunk, cursorCell.x, cursorCell.y);
                                    if (registeredBlock.type != MarkedType.None && registeredBlock.worldItem.IsWaterable)
                                        return true;
                                    return false;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True when an action should start without locking movement. The checks run in this order,
        /// and the first match decides: a queued item use, a Misc placement on button press, then
        /// held-button actions for bow, consumable, block and tool, and finally secondary-button
        /// back-layer actions. Sleeping, sitting, item use and open menu tabs always block.
        /// </summary>
        public bool WantsFreeMovement
        {
            get
            {
                if (UsingItem || MenuManager.Instance.CurrentTab != MenuManager.Tab.None || (entity.GetBedController && entity.GetBedController.IsSleeping) || (entity.GetSitController && entity.GetSitController.IsSitting))
                {
                    return false;
                }
                if(wantUseItem)
                {
                    return true;
                }
                // Misc placement reacts to the press itself, so one click places once. Blocks
                // below react to the held button and place again on each pass.
                if (entity.Input.MainHandButtonDown && MainHand != null && MainHand.Item is Misc)
                {
                    ChunkBlock cursorCell = Region.Instance.GetChunkBlock();
                    if (Region.Instance.GetBlocked(cursorCell.chunk, cursorCell.x, cursorCell.y))
                    {
                        return false;
                    }
                    return true;
                }else if (entity.Input.MainHandButton && MainHand != null)
                {
                    if (MainHand.Item is Weapon && (MainHand.Item as Weapon).weaponType == WeaponType.Bow)
                    {
                        // Without arrows in the secondary hand, a warning is queued and the check
                        // falls through to the secondary-button test.
                        if(SecondaryHand && SecondaryHand.Item is Ammo && (SecondaryHand.Item as Ammo).ammoType == Ammo.AmmoType.Arrow)
                        {
                            return true;
                        }else
                        {
                            MessageManager.Instance.AddLangWarningMessage("ui.NoArrows");
                        }
                    }
                    else if (MainHand.Item is Consumable)
                    {
                        return true;
                    }
                    else if (MainHand.Item is Block)
                    {
                        ChunkBlock cursorCell = Region.Instance.GetChunkBlock();
                        if (Region.Instance.GetBlocked(cursorCell.chunk, cursorCell.x, cursorCell.y))
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (MainHand.Item is ToolItem)
                    {
                        // Front-layer tools need reach, an allowed target and something in front.
                        // A block lookup that returns null counts as breakable, and a hoe needs
                        // the cursor cell to be good for plowing.
                        if (AllowedMiningDistanceFromHands() && AllowedMiningType() && Region.Instance.HasSomething(false))
                        {
                            ChunkBlock cursorCell = Region.Instance.GetChunkBlock();
                            if (Region.Instance.GetBlocked(cursorCell.chunk, cursorCell.x, cursorCell.y))
                            {
                                return false;
                            }
                            if (cursorCell.chunk.IsIndestructibleBlock(cursorCell.x, cursorCell.y, false))
                            {
                                return false;
                            }
                            BlockID frontBlock = Region.Instance.GetBlock(cursorCell.chunk, cursorCell.x, cursorCell.y, false);
                            Block block = ItemDatabase.Instance.GetItem<Block>((int)frontBlock);
                            ToolType toolType = (MainHand.Item as ToolItem).toolType;
                            switch (toolType)
                            {
                                case ToolType.Pickaxe:
                                    if (block == null || block.breakableByPickaxe)
                                        return true;
                                    return false;
                                case ToolType.Axe:
                                    if (block == null || block.breakableByAxe)
                                        return true;
                                    return false;
                                case ToolType.Hoe:
                                    if (Region.Instance.IsGoodForPlowing())
                                        return true;
                                    return false;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                // The secondary button targets the back layer. Blocks are allowed here, with reach
                // checked later by PlaceBlock, while tools need the same reach and permission
                // tests against the back block. The indestructible test still reads the front
                // layer.
                if (entity.Input.SecondaryHandButton)
                {
                    ChunkBlock cb = Region.Instance.GetChunkBlock();
                    if (Region.Instance.GetBlocked(cb.chunk, cb.x, cb.y))
                    {
                        return false;
                    }
                    if (cb.chunk.IsIndestructibleBlock(cb.x, cb.y, false))
                    {
                        return false;
                    }
                    if (MainHand != null && MainHand.Item is Block)
                    {
                        return true;
                    }
                    if (MainHand != null && MainHand.Item is ToolItem)
                    {
                        if (AllowedMiningDistanceFromHands() && AllowedMiningType() && Region.Instance.HasSomething(true))
                        {
                            BlockID backBlock = Region.Instance.GetBlock(cb.chunk, cb.x, cb.y, true);
                            Block block = ItemDatabase.Instance.GetItem<Block>((int)backBlock);
                            switch ((MainHand.Item as ToolItem).toolType)
                            {
                                case ToolType.Pickaxe:
                                    if (block == null || block.breakableByPickaxe)
                                        return true;
                                    return false;
                                case ToolType.Axe:
                                    if (block == null || block.breakableByAxe)
                                        return true;
                                    return false;
                                default:
                                    return false;
                            }
                        }
                    }
                }
                return false;
            }
        }
    }
}
