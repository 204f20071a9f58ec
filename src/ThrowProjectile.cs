/*
 * Holds a projectile invisible, fades it in, and after delay seconds throws it at target along an
 * arc that leaves at throwAngle. target and damageInfo must be set before the delay runs out. Once
 * thrown, when its speed drops below 1 it moves to the Default layer, then fades out and is
 * destroyed three seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EntityManager;
public class ThrowProjectile : MonoBehaviour
{
    public float delay;
    public float throwAngle;

    [HideInInspector]
    public Entity target;

    [HideInInspector]
    public DamageInfo damageInfo;

    HitBox hitBox;

    SpriteRenderer sprite;

    Rigidbody2D rb;

    float timer;
    bool fired;
    bool destroying;
    float timerVelocity;
    // Start is called before the first frame update
    void Start()
    {
        sprite = GetComponent<SpriteRenderer>();
        rb = GetComponent<Rigidbody2D>();
        hitBox = GetComponent<HitBox>();
        Color newColor = sprite.color;
        newColor.a = 0;
        sprite.color = newColor;
        timer = Time.time + delay;
    }



    // Update is called once per frame
    void Update()
    {
        if (!fired && sprite.color.a < 1)
        {
            Color newColor = sprite.color;
            // Alpha rises by 3 per second, so the projectile is fully visible about a third of a
            // second after Start.
            newColor.a += Time.deltaTime * 3;
            sprite.color = newColor;
        }

        if (!fired && Time.time > timer)
        {
            fired = true;
            // Detached so it stops moving with whatever held it, then handed over to physics.
            transform.SetParent(null);
            rb.isKinematic = false;
            hitBox.Activate(damageInfo);

            float dist = (Mathf.Abs(target.TargetablePosition.x - transform.position.x));
            float tan = Mathf.Tan(throwAngle * Mathf.Deg2Rad);
            float deltaHeight = target.TargetablePosition.y - transform.position.y;
            // Horizontal speed from the arc y = x·tan(angle) + g·x²/(2v²) passing through the
            // target. Example: angle 45, dist 4, same height, gravity -9.81 gives v² = -156.96 /
            // -8 = 19.62, v ≈ 4.43, and the same vertical speed. Only a target below the line at
            // throwAngle gives a real root.
            float velocity = Mathf.Sqrt(Physics2D.gravity.y * dist * dist / (2 * (deltaHeight - dist * tan)));
            float yVelocity = tan * velocity;
            Vector2 newVelocity = new Vector2(velocity,yVelocity);
            if (target.TargetablePosition.x - transform.position.x < 0)
                newVelocity.x *= -1;
            rb.velocity = newVelocity;
        }
    }

    void FixedUpdate()
    {
        if (fired && !destroying)
        {
            if (rb.velocity.magnitude < 1)
            {
                gameObject.layer = LayerMask.NameToLayer("Default");
                DestroyProjectile();
            }
        }
    }


    public virtual void DestroyProjectile()
    {
        destroying = true;
        StartCoroutine(DoDestroyProjectile());
    }
    protected virtual IEnumerator DoDestroyProjectile()
    {
        yield return new WaitForSeconds(3);
        if (sprite)
        {
            while (sprite.color.a > 0)
            {
                Color newColor2 = sprite.color;

                newColor2.a -= Time.deltaTime;
                if (newColor2.a < 0)
                    newColor2.a = 0;
                sprite.color = newColor2;
                yield return null;
            }
        }
        Destroy(gameObject);
    }
}
