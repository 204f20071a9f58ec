/*
 * Damaging contact surface with a per-target cooldown. After each hit, its physics body is
 * switched off and then switched back on after a delay.
 */
using UnityEngine;

public class Hazard : MonoBehaviour
{
    public int damage;
    public float damageDelay;
    public SFX hitSound;
    public WorldItem worldItem;

    private Rigidbody2D rb;
    private EntityManager.HitBox hitBox;

    private void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        hitBox = GetComponent<EntityManager.HitBox>();
        hitBox.Activate(DamageInfoFactory.Create(damage, DamageType.Physical, null, HitPower.Minimum, hitSound));
        hitBox.Hit += OnHit;
    }

    private void OnHit(Collider2D collider, EntityManager.HurtBox hurtBox)
    {
        var delay = damageDelay;

        // If the target was hit by any hazard within the last second, doDamage is turned off and
        // the pause lasts only for the rest of that second. For example, a last hit at 10.0 with
        // Time.time at 10.3 gives a 0.7 second pause.
        if (hurtBox.lastHazardTime + 1f > Time.time)
        {
            hitBox.doDamage = false;
            delay = (hurtBox.lastHazardTime + 1f) - Time.time;
        }
        else
        {
            hurtBox.lastHazardTime = Time.time;
        }

        rb.simulated = false;

        // Only the newest re-enable stays pending.
        StopAllCoroutines();
        StartCoroutine(Reenable(delay));
    }

    private System.Collections.IEnumerator Reenable(float delay)
    {
        yield return new WaitForSeconds(delay);
        rb.simulated = true;
    }
}
