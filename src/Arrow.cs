/*
 * A projectile held at the hand until Fire detaches it and launches it with a physics impulse
 * along its facing. Afterwards, Update turns it to match its velocity and calls DestroyProjectile
 * once maxTime has passed. A hurtbox hit goes through OnHit, and a collision with anything outside
 * the Hurt and ProjectileDefense layers sticks the arrow. Both paths stop simulation and start
 * DoDestroyProjectile, which waits five seconds, turns off the particle activator, fades the
 * sprite and destroys the object.
 */
using UnityEngine;

public class Arrow : MonoBehaviour
{
    public Ammo ammo;
    public float speed;
    public float weight = 0.5f;
    public ProjectileType movementType;
    public HitPower hitPower;
    public float particlesDelay;
    public EntityManager.HitBox hitBox;
    public ObjectParticleActivator activator;
    public float maxTime;
    public bool destroyOnHit;
    public bool attachOnHit;
    public SpriteRenderer arrowSprite;
    public TrailRenderer trail;
    public Transform handPosition;
    /// <summary>
    /// Launch direction in world space, taken from transform.right at the moment of firing.
    /// </summary>
    protected Vector2 direction;
    protected float maxTimer;
    protected Rigidbody2D rb;
    protected bool fired;
    public bool Fired
    {
        get
        {
            return fired;
        }
    }
    public float YVelocity
    {
        get
        {
            return yVelocity;
        }
    }

    /// <summary>
    /// Vertical speed built up by gravity; only the Gravity branch of Move changes it.
    /// </summary>
    private float yVelocity;
    /// <summary>
    /// Set by DestroyProjectile so that Update stops checking the timeout and rotating once
    /// teardown has begun.
    /// </summary>
    private bool destroying;

    protected DamageInfo damageInfo;

    /// <summary>
    /// Running Start as a coroutine delays the particle activator by particlesDelay; without an
    /// activator it ends at once.
    /// </summary>
    private System.Collections.IEnumerator Start()
    {
        if (activator)
        {
            yield return new WaitForSeconds(particlesDelay);
            activator.Activate();
        }
    }

    void Update()
    {
        if (fired && !destroying)
        {
            if (Time.time > maxTimer)
            {
                DestroyProjectile();
            }

            // Only while physics moves the arrow: pointing it along its velocity makes a falling
            // arrow tip downward.
            if (!rb.isKinematic)
            {
                transform.rotation = Rotation2D.LookAt(transform, (Vector2)transform.position + rb.velocity);
            }
        }
    }

    protected virtual void Move()
    {
        if (movementType == ProjectileType.Linear)
        {
            Vector3 translation = direction * Time.deltaTime * speed;
            transform.Translate(translation);
        }
        else if (movementType == ProjectileType.Gravity)
        {
            // Gravity is added into yVelocity each frame. The horizontal part is applied in local
            // space and the vertical part in world space, so the drop stays straight down however
            // the arrow is rotated.
            yVelocity += Time.deltaTime * Region.Instance.gravity;

            float xTranslation = direction.x * Time.deltaTime * speed;
            float yTranslation = direction.y * Time.deltaTime * speed + yVelocity * Time.deltaTime;
            transform.Translate(new Vector3(xTranslation, 0, 0));
            transform.Translate(new Vector3(0, yTranslation, 0), Space.World);
        }
    }

    public virtual void Fire(Weapon weapon, EntityManager.Entity entity)
    {
        Fire(weapon.damage, entity);
    }

    public virtual void Fire(int damage, EntityManager.Entity entity)
    {
        if (!fired)
        {
            // desactivamos el padre
            transform.SetParent(null);

            // A mirrored arrow with negative x scale is unmirrored by negating both x and y scale
            // and turning it 180 degrees. This keeps the same on-screen look while transform.right
            // now points the way the arrow faces.
            if (transform.localScale.x < 0)
            {
                transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y * -1, transform.localScale.z);

                Vector3 euler = transform.rotation.eulerAngles;
                transform.eulerAngles = new Vector3(euler.x, euler.y, euler.z + 180);
            }

            direction = transform.right;
            hitBox.Hit += OnHit;
            // maxTimer is an absolute time that Update compares against Time.time.
            maxTimer = Time.time + maxTime;
            fired = true;

            // Total damage is the fired damage plus the ammo's damage; the damage type comes from
            // the ammo, and the firing entity is passed along with it.
            damageInfo = DamageInfoFactory.Create(damage + ammo.damage, ammo.damageType, entity, hitPower, AudioManager.Instance.audioSettings.arrowHit);

            trail.enabled = true;

            hitBox.Activate(damageInfo);
            rb = hitBox.GetComponent<Rigidbody2D>();
            // Making the body dynamic and applying an impulse of 23 along direction hands motion
            // over to physics; speed does not affect this launch.
            rb.isKinematic = false;
            rb.AddForce(direction * 23, ForceMode2D.Impulse);
        }
    }

    public virtual void DestroyProjectile()
    {
        destroying = true;
        StartCoroutine(DoDestroyProjectile());
    }

    protected virtual System.Collections.IEnumerator DoDestroyProjectile()
    {
        yield return new WaitForSeconds(5f);

        if (activator)
        {
            activator.Deactivate();
        }
        if (arrowSprite)
        {
            // Alpha drops by deltaTime every frame, so a fully opaque sprite fades out in about
            // one second.
            while (arrowSprite.color.a > 0f)
            {
                Color c = arrowSprite.color;
                c.a -= Time.deltaTime;
                arrowSprite.color = c;
                yield return null;
            }
        }
        Destroy(gameObject);
    }

    protected virtual void OnHit(Collider2D collider, EntityManager.HurtBox hurtbox)
    {
        arrowSprite.sortingLayerName = "Objects";
        // Stopping simulation keeps the arrow where it struck; with attachOnHit it is also
        // parented so it moves with the struck collider.
        rb.simulated = false;
        if (attachOnHit)
        {
            transform.SetParent(collider.transform);
        }
        if (destroyOnHit)
        {
            Destroy(gameObject);
        }
        
        DestroyProjectile();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Colliders on the Hurt and ProjectileDefense layers are ignored here; any other collision
        // plays the stick sound, disarms the hitbox and freezes the arrow.
        if (collision.collider.gameObject.layer != LayerMask.NameToLayer("Hurt") && collision.collider.gameObject.layer != LayerMask.NameToLayer("ProjectileDefense"))
        {
            AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.arrowStick, transform, false);

            hitBox.Deactivate();
            rb.simulated = false;
            DestroyProjectile();
        }
    }
}
