/*
 * Describes one timed effect in a mob's action and carries it out. ActionEventType names the
 * effect, and a MobActionEvent holds the settings for every kind, of which DoAction reads only
 * those its type needs. Callers pass in the damage values, the acting entity and a hit sound; only
 * ActivateHitbox and CustomAction read the damage. The time field is not read here. Kinds with no
 * case (DoNothing, SpendStamina and StartCooldown) do nothing in DoAction.
 */
using System;
using EntityManager;
using UnityEngine;

public enum ActionEventType
{
    DoNothing,
    ShakeCamera,
    ActivateHitbox,
    DeactivateHitbox,
    SpendStamina,
    StartCooldown,
    SpawnPrefab,
    SpawnAndPlayParticle,
    ActivateBlockDestructor,
    CustomAction,
    PlaySound,
    PlayWeaponSwing,
    SetAirVelocity,
    MultiplyVelocity,
    EnableAlternativeHurtbox,
    DisableAlternativeHurtbox,
    EnableSpriteUp,
    DisableSpriteUp,
}

/// <summary>
/// Serializable, so Unity stores each event's settings with whatever serialized object holds it;
/// fields the chosen type ignores may stay unset.
/// </summary>
[Serializable]
public class MobActionEvent
{
    public float time;
    public ShakeType shakeType;
    public ActionEventType type;
    public GameObject prefab;
    public Particle particle;
    public bool flipDirection;
    public bool inverted;
    public CustomActionEvent customAction;
    public BlockDestructor blockDestructor;
    public SFX sound;
    public Transform soundParent;
    public Transform spawnPosition;
    public HitBox hitbox;
    public HurtBox hurtbox;
    public Vector2 velocity;
    public WeaponType weaponType;
    public RotateWithGround rotateScript;
    /// <summary>
    /// Runs the effect chosen by type, dereferencing only the fields that kind uses: for example,
    /// SpawnPrefab needs spawnPosition and prefab, plus entity when flipDirection is set, while
    /// PlaySound needs only sound and soundParent.
    /// </summary>
    public void DoAction(int damage, DamageType damageType, Entity entity, HitPower hitpower, SFX hitSound)
    {
        switch (type)
        {
            case ActionEventType.ShakeCamera:
                // Shake kinds without a case here leave the camera still.
                switch (shakeType)
                {
                    case ShakeType.GreatWeapon:
                        GameManager.Instance.CamTrack.ShakeGreatWeapon();
                        break;
                    case ShakeType.WeakHurt:
                        GameManager.Instance.CamTrack.ShakeWeakHurt();
                        break;
                    case ShakeType.StrongHurt:
                        GameManager.Instance.CamTrack.ShakeStrongHurt();
                        break;
                    case ShakeType.MediumShake:
                        GameManager.Instance.CamTrack.ShakeAction();
                        break;
                    case ShakeType.ShakeStomp:
                        GameManager.Instance.CamTrack.ShakeStomp(0);
                        break;
                    default:
                        break;
                }
                break;
            case ActionEventType.ActivateHitbox:
                // Packs the damage arguments into one DamageInfo for the hitbox.
                hitbox.Activate(DamageInfoFactory.Create(damage, damageType, entity, hitpower, hitSound));
                break;
            case ActionEventType.DeactivateHitbox:
                hitbox.Deactivate();
                break;
            case ActionEventType.SpawnPrefab:
                var pos = spawnPosition.position;
                // Spawned at the spawn point's world position with no rotation and no parent, so
                // it does not follow the mob afterwards.
                var prefabSpawned = UnityEngine.Object.Instantiate(prefab,pos,Quaternion.identity);
                

                // Giving any child hitbox the acting entity makes hits from the spawned object
                // count as that entity's; a prefab with no hitbox skips this.
                HitBox hit = prefabSpawned.GetComponentInChildren<HitBox>();
                if (hit != null)
                {
                    hit.entity = entity;
                }
                if (flipDirection)
                {
                    // Facing left gives (180, 0, 180), the same orientation as a half turn about
                    // y, so the object points along negative x; inverted swaps the two results.
                    // Example: LastFacedDirection -1 with inverted false gives (180, 0, 180), and
                    // 0 counts as facing right.
                    if (entity.LastFacedDirection < 0)
                    {
                        if (inverted)
                            prefabSpawned.transform.eulerAngles = Vector3.zero;
                        else
                            prefabSpawned.transform.eulerAngles = new Vector3(180f, 0, 180f);
                    }
                    else
                    {
                        if (inverted)
                            prefabSpawned.transform.eulerAngles = new Vector3(180f, 0, 180f);
                        else
                            prefabSpawned.transform.eulerAngles = Vector3.zero;
                    }
                }

                break;
            case ActionEventType.SpawnAndPlayParticle:
                pos = spawnPosition.position;
                // Same steps as SpawnPrefab, but the object comes from ParticleManager rather than
                // being instantiated, and it is played only after being turned.
                Particle part = ParticleManager.Instance.Spawn(this.particle,pos);
                HitBox h = part.GetComponentInChildren<HitBox>();
                if (h != null)
                {
                    h.entity = entity;
                }
                if (flipDirection)
                {
                    if(entity.LastFacedDirection < 0)
                    {
                        if (inverted)
                            part.transform.eulerAngles = Vector3.zero;
                        else
                            part.transform.eulerAngles = new Vector3(180f, 0, 180f);
                    }
                    else
                    {
                        if(inverted)
                            part.transform.eulerAngles = new Vector3(180f,0,180f);
                        else
                            part.transform.eulerAngles = Vector3.zero;
                    }
                }
                part.Play();
                break;
            case ActionEventType.ActivateBlockDestructor:
                // flip is true when the entity faces left, or when it faces right and
                // invertedDirection is set; for example, LastFacedDirection 1 with
                // invertedDirection true gives true, and 0 gives false either way.
                bool flip = entity.invertedDirection ? entity.LastFacedDirection > 0 : entity.LastFacedDirection < 0;
                blockDestructor.Activate(flip);
                break;
            case ActionEventType.CustomAction:
                customAction.CustomAction(damage,entity, hitpower);
                break;
            case ActionEventType.PlaySound:
                AudioManager.Instance.SpawnAndPlay(sound, soundParent);
                break;
            case ActionEventType.PlayWeaponSwing:
                SFX wSound = AudioManager.Instance.GetWeaponSwing(weaponType);
                // GetWeaponSwing may return no sound for a weapon type; then nothing plays.
                if (wSound)
                {
                    AudioManager.Instance.SpawnAndPlay(wSound, entity.transform);
                }
                break;
            case ActionEventType.SetAirVelocity:
                // Replaces both axes of the velocity with the configured vector.
                entity.Velocity = velocity;
                break;
            case ActionEventType.MultiplyVelocity:
                // Scales each axis separately: velocity (0.5, 1) halves horizontal speed and keeps
                // vertical speed.
                entity.Velocity = new Vector2(entity.Velocity.x * velocity.x,entity.Velocity.y * velocity.y);
                break;
            case ActionEventType.EnableAlternativeHurtbox:
                hurtbox.EnableAlternative();
                break;
            case ActionEventType.DisableAlternativeHurtbox:
                hurtbox.DisableAlternative();
                break;
            case ActionEventType.EnableSpriteUp:
                rotateScript.KeepSpriteUp = true;
                break;
            case ActionEventType.DisableSpriteUp:
                rotateScript.KeepSpriteUp = false;
                break;
            default:
                break;
        }
    }
}
