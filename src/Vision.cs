/*
 * Reports what enters this trigger: a collider tagged isPlayer raises PlayerOnSight, and any
 * hurtbox of a different entity raises EntityOnSight.
 */
using UnityEngine;
using EntityManager;
public class Vision : MonoBehaviour
{
    public Entity entity;
    public delegate void EntityDelegate(Entity entity);
    public event System.EventHandler PlayerOnSight;
    public event EntityDelegate EntityOnSight;

    public void OnTriggerEnter2D(Collider2D other)
    {
        // With no PlayerOnSight listener, a player collider goes on to the entity check.
        if (other.CompareTag("isPlayer") && PlayerOnSight != null)
        {
            PlayerOnSight(this, System.EventArgs.Empty);
        }
        else if (EntityOnSight != null)
        {
            HurtBox h = other.GetComponent<HurtBox>();
            if (h != null && h.entity != entity && h.entity != null)
            {
                EntityOnSight(h.entity);   
            }
        }


    }

}
