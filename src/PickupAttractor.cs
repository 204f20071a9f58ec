/*
 * Starts a pickup seeking this object when one on the Pickup layer enters its trigger and the
 * inventory has room for it.
 */
using UnityEngine;

public class PickupAttractor : MonoBehaviour
{
    public void OnTriggerEnter2D(Collider2D other)
    {

        if (other.gameObject.layer == LayerMask.NameToLayer("Pickup"))
        {
            Pickup pickup = other.GetComponent<Pickup>();          
            if(MenuManager.Instance.inventory.HasSpace(pickup.Item))
                pickup.Seek(transform);
        }
    }

}
