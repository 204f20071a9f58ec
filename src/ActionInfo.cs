/*
 * Describes a timed action as a list of serialized events, each of which performs one effect when
 * dispatched through DoAction. ActionInfo.InitEvents sorts the events by time and gives each one
 * the shared Hands, the Entity and the owning ActionInfo. That binding must happen before
 * DoAction, because most branches dereference those references. Each event reads its parameters
 * from generic fields whose meaning depends on its type. StartCooldown events write the owning
 * ActionInfo's cooldown timer, which InCooldown compares against Time.time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using EntityManager;

[System.Serializable]
public class ActionEvent
{
    /// <summary>
    /// Sort key used by InitEvents; DelayedAttribute makes the inspector apply edits only on Enter
    /// or focus loss.
    /// </summary>
    [DelayedAttribute]
    public float time;
    public ActionEventType type;
    /// <summary>
    /// When set, the position returned by Check replaces the hand position, and a zero vector
    /// cancels the spawn.
    /// </summary>
    public SpawnChecker checker;
    public GameObject prefab;
    public SFX sound;
    public Transform soundParent;
    public EntityManager.HitBox hitbox;
    /// <summary>
    /// The generic parameters depend on type: X and Y velocity for SetAirVelocity, the two
    /// multipliers for MultiplyVelocity, and cooldown seconds (floatValue1) for StartCooldown.
    /// bool1 and bool2 choose the axes for SetAirVelocity, and intValue is the stamina cost.
    /// </summary>
    public float floatValue1;
    public float floatValue2;
    public bool bool1;
    public bool bool2;
    public int intValue;


    /// <summary>
    /// Runtime references are excluded from serialization and stay null until Init runs.
    /// </summary>
    [System.NonSerialized]
    private EntityManager.Hands hands;
    [System.NonSerialized]
    private EntityManager.Entity entity;
    [System.NonSerialized]
    private ActionInfo actionInfo;

    public void Init(EntityManager.Hands hands, EntityManager.Entity entity, ActionInfo actionInfo)
    {
        this.hands = hands;
        this.entity = entity;
        this.actionInfo = actionInfo;
    }

    /// <summary>
    /// isMainHand selects which hand's item supplies the weapon data for the hitbox and the swing
    /// sound.
    /// </summary>
    public void DoAction(bool isMainHand)
    {
        switch (type)
        {
            case ActionEventType.ShakeCamera:
                GameManager.Instance.CamTrack.ShakeGreatWeapon();
                break;
            case ActionEventType.SpawnPrefab:
                Vector3 pos = hands.transform.position;
                if(checker != null)
                {
                    pos = checker.Check();
                    // Vector3.zero signals that no spot was found, so a checker result exactly at
                    // the world origin also cancels the spawn.
                    if (pos == Vector3.zero)
                        return;
                }
                GameObject obj = GameObject.Instantiate(prefab, pos, Quaternion.identity);
                // Euler (180,0,180) equals a half turn about the vertical axis, so the spawned
                // object faces the other way.
                if (entity.LastFacedDirection != 1)
                    obj.transform.eulerAngles = new Vector3(180, 0, 180);
                break;
            case ActionEventType.SpawnAndPlayParticle:
                pos = hands.transform.position;
                if (checker != null)
                {
                    pos = checker.Check();
                    if (pos == Vector3.zero)
                        return;
                }
                GameObject particleObject = GameObject.Instantiate(prefab, pos, Quaternion.identity);
                // Requires the prefab to carry a Particle; Play runs after the flip, so the effect
                // starts already facing the right way.
                Particle part = particleObject.GetComponent<Particle>();
                if (entity.LastFacedDirection != 1)
                    particleObject.transform.eulerAngles = new Vector3(180, 0, 180);
                part.Play();
                break;
            case ActionEventType.ActivateHitbox:
                if (isMainHand)
                {
                    // The main hand deals weapon damage and adds Ammo from the secondary hand when
                    // that hand holds some. Any non-weapon item gives a default DamageInfo.
                    if (hands.MainHand.Item is Weapon)
                    {
                        Weapon weapon = hands.MainHand.Item as Weapon;
                        if (hands.SecondaryHand && hands.SecondaryHand.Item is Ammo)
                        {
                            Ammo ammo = hands.SecondaryHand.Item as Ammo;
                            hitbox.Activate(DamageInfoFactory.Create(weapon, entity, ammo));
                        } else
                            hitbox.Activate(DamageInfoFactory.Create(weapon, entity, null));
                    } else
                        hitbox.Activate(new DamageInfo());
                } else
                {
                    // The off-hand path always passes null ammo.
                    if (hands.SecondaryHand.Item is Weapon)
                    {
                        Weapon weapon = hands.SecondaryHand.Item as Weapon;
                        hitbox.Activate(DamageInfoFactory.Create(weapon, entity, null));
                    } else
                        hitbox.Activate(new DamageInfo());
                }
                break;
            case ActionEventType.DeactivateHitbox:
                hitbox.DeactivateByHit();
                break;
            case ActionEventType.SpendStamina:
                entity.EntityInfo.SpendStamina(intValue);
                break;
            case ActionEventType.SetAirVelocity:
                // Applies only in the air; the flags let one axis keep its velocity. Example:
                // bool1 true, bool2 false, floatValue1 3 sets X to 3 and leaves Y untouched.
                if (!entity.Grounded)
                {
                    if (bool1)
                        entity.SetVelocityX(floatValue1);
                    if (bool2)
                        entity.SetVelocityY(floatValue2);
                }
                break;
            case ActionEventType.MultiplyVelocity:
                entity.MultiplyVelocity(floatValue1, floatValue2);
                break;
            case ActionEventType.StartCooldown:
                // Writes the cooldown of the ActionInfo that bound this event in InitEvents.
                actionInfo.StartCooldown(floatValue1);
                break;
            case ActionEventType.PlaySound:
                AudioManager.Instance.SpawnAndPlay(sound, soundParent, false);
                break;
            case ActionEventType.PlayWeaponSwing:
                SFX swing = null;
                if (isMainHand)
                {
                    // Reads weaponType from the hand's item cast with as, so the item must be a
                    // Weapon here.
                    swing = AudioManager.Instance.GetWeaponSwing((hands.MainHand.Item as Weapon).weaponType);
                } else
                {
                    swing = AudioManager.Instance.GetWeaponSwing((hands.SecondaryHand.Item as Weapon).weaponType);
                }
                // Plays only when a swing SFX exists for that weapon type.
                if (swing)
                    AudioManager.Instance.SpawnAndPlay(swing, entity.transform, false);
                break;
            // These types have no effect in this dispatcher.
            case ActionEventType.DoNothing:
            case ActionEventType.ActivateBlockDestructor:
            case ActionEventType.CustomAction:
            case ActionEventType.EnableAlternativeHurtbox:
            case ActionEventType.DisableAlternativeHurtbox:
            case ActionEventType.EnableSpriteUp:
            case ActionEventType.DisableSpriteUp:
            default:
                break;
        }
    }
}

[System.Serializable]
public class ActionInfo
{
    /// <summary>
    /// The durations and animation names are not read inside this class.
    /// </summary>
    public float prepTime;
    public float time;
    public float animationSpeed = 1;
    public string prepAnimationName;
    public string animationName;
    public string airAnimationName;
    public List<ActionEvent> actionEvents;

    /// <summary>
    /// Absolute Time.time at which the cooldown ends; it starts at 0, so there is no cooldown until
    /// StartCooldown runs.
    /// </summary>
    private float cooldownTimer;

    public void InitEvents(Hands hands, EntityManager.Entity entity)
    {
        // OrderBy is stable, so events with equal time keep their authored order; the sorted copy
        // replaces the serialized list.
        actionEvents = actionEvents.OrderBy(a => a.time).ToList();
        foreach (var actionEvent in actionEvents)
        {
            actionEvent.Init(hands, entity, this);
        }
    }

    public void StartCooldown(float cooldown)
    {
        // Example: at Time.time 10 with cooldown 2.5 the timer becomes 12.5, and InCooldown stays
        // true until time passes 12.5.
        cooldownTimer = Time.time + cooldown;
    }

    /// <summary>
    /// Strict comparison, so the cooldown ends exactly when Time.time reaches the timer.
    /// </summary>
    public bool InCooldown => cooldownTimer > Time.time;
}
