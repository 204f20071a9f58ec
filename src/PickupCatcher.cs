/*
 * Collects a pickup as soon as it touches this trigger, adding it to the inventory with a sound;
 * if the inventory is full, the pickup stops seeking and falls back to physics.
 */
using UnityEngine;

public class PickupCatcher : MonoBehaviour
{
    Inventory inventory;
    void Start()
    {
        inventory = MenuManager.Instance.inventory;
    }

    void OnTriggerEnter2D(Collider2D other)
    {

        if(other.gameObject.layer == LayerMask.NameToLayer("Pickup"))
        {
            Pickup pickup = other.GetComponent<Pickup>();
            if (inventory.HasSpace(pickup.Item))
            {
                inventory.AddItem(pickup.Item, pickup.Quantity, true);
                AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.collectDrop, transform);
                Destroy(other.gameObject);
            }
            else
            {
                pickup.StopSeek();
            }
        }
    }
}
