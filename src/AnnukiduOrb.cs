/*
 * An electrical orb that stays on its parent for startDelay, then detaches, arms a weak damage
 * hitbox and flies forward along its local right axis while turning toward the player. Its speed
 * starts at startSpeed and eases down to speed at slowdownSpeed units per second. When
 * maxFollowTime runs out it spawns the hitbox's collision particle and destroys itself; a hit or a
 * collision reported by the hitbox also destroys it through Hit.
 */
using UnityEngine;

public class AnnukiduOrb : MonoBehaviour
{
    public float speed;
    public float startSpeed;
    public float rotationSpeed;
    public float startDelay;
    public int damage;
    public EntityManager.HitBox hitbox;
    public float maxFollowTime;

    public SFX sound;

    /// <summary>
    /// Deceleration rate in units per second; the default of 1 lowers currentSpeed by one unit each
    /// second until it reaches speed.
    /// </summary>
    [HideInInspector]
    public float slowdownSpeed = 1;

    private int phase = 1;
    private EntityManager.Entity player;
    private Vector2 pos;
    private float delay;
    private float currentSpeed;

    private SFX soundInstance;


    // Start is called before the first frame update
    void Start()
    {
        player = GameManager.Instance.player.Entity;
        delay = startDelay;
        // Both deactivation events go to Hit, so the orb is removed whether it strikes a target or
        // an obstacle.
        hitbox.DeactivatedByHit += Hit;
        hitbox.DeactivatedByCollision += Hit;

        // instanciamos sonido
        SFX sfx = AudioManager.Instance.Spawn(sound, transform, false);
        if (sfx)
            sfx.Play();
    }

    private void Hit(EntityManager.HitBox hitbox)
    {
        sound.Stop();
        Destroy(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        switch (phase)
        {
            case 1:
                if (delay > 0)
                    delay -= Time.deltaTime;
                else
                {
                    // soltamos orbe
                    transform.SetParent(null);
                    phase = 2;
                    hitbox.Activate(DamageInfoFactory.Create(damage, DamageType.Electrical, null, HitPower.Weak, null));

                    currentSpeed = startSpeed;
                }
                
                break;
            case 2:
                // The serialized field itself is counted down, so it serves as the remaining
                // lifetime once the orb is released.
                if (maxFollowTime > 0)
                    maxFollowTime -= Time.deltaTime;
                else
                {
                    ParticleManager.Instance.Spawn(hitbox.spawnOnCollision, transform.position).Play();
                    Destroy(gameObject);
                }

                // seguimos lentamente a la jugadora
                currentSpeed = Mathf.Max(speed, currentSpeed - Time.deltaTime * slowdownSpeed);
                // Movement is along local right, so the rotation below steers the path. Example:
                // startSpeed 8, speed 3 and slowdownSpeed 1 reach the floor of 3 after five
                // seconds.
                transform.Translate(Vector3.right * Time.deltaTime * currentSpeed);
                // Within 2 units of the player the turn rate is halved, so the orb turns more
                // widely at close range.
                if (Vector2.Distance(transform.position, player.TargetablePosition) > 2f)
                {
                    transform.rotation = Rotation2D.SmoothLookAt(transform, player.TargetablePosition, rotationSpeed);
                }
                else
                {
                    transform.rotation = Rotation2D.SmoothLookAt(transform, player.TargetablePosition, rotationSpeed * 0.5f);
                }
                break;
        }
    }
}
