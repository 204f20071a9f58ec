/*
 * Handles a dropped item lying in the world and its flight into the inventory. Start tosses it up
 * through physics; Seek, called from outside, starts DoSeek, which after a short pause turns
 * physics off and steers the pickup toward a target. When the pickup reaches the target or two
 * seconds pass, it is added to the inventory and destroyed, or, if the inventory is full, StopSeek
 * hands it back to physics.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Pickup : MonoBehaviour
{
    Item item;
    int quantity;

    public float acceleration;

    public float rotationSpeed;

    public bool applyInitialVelocity;

    public Collider2D col;

    public Rigidbody2D rb;

    public SpriteRenderer spriteRenderer;

    bool rotateSprite;

    public Item Item
    {
        get
        {
            return item;
        }
        set
        {
            // Setting Item resets Quantity to 1, so Quantity must be set afterwards.
            item = value;
            quantity = 1;
            spriteRenderer.sprite = item.dropIcon;
            spriteRenderer.transform.localPosition = Vector3.zero;

            rotateSprite = item.rotatePickup;
        }
    }

    public int Quantity
    {
        get
        {
            return quantity;
        }
        set
        {
            quantity = value;
        }
    }

    void LateUpdate()
    {
        // Keeps the sprite upright every frame while the body may spin, unless the item has
        // rotatePickup set.
        if (!rotateSprite)
        {
            spriteRenderer.transform.eulerAngles = Vector3.zero;
        }
    }

    protected void Start()
    {
        if (applyInitialVelocity)
        {
            rb.velocity = new Vector3(Random.Range(-1f,1f),4, 0);
            // Pushing at a point up to 0.3 units off centre gives the toss some spin as well as
            // movement.
            rb.AddForceAtPosition(new Vector3(10,10,0), new Vector3(transform.position.x+Random.Range(-0.3f,0.3f), transform.position.y-Random.Range(-0.3f, 0.3f), transform.position.z));
        }
        else
        {
            rb.velocity = new Vector3(0, 3, 0);
        }
    }

    float currentAcceleration;


    bool seeking;

    Transform target;

    public void Seek(Transform target)
    {
        // Calls made while already seeking are ignored, so the first target holds.
        if (!seeking)
        {
            this.target = target;
            StartCoroutine(DoSeek());
        }

    }

    public void StopSeek()
    {
        StopAllCoroutines();
        seeking = false;
        rb.simulated = true;
    }

    IEnumerator DoSeek()
    {
        seeking = true;
        yield return new WaitForSeconds(0.25f);
        // Physics is off from here, so only the steering below moves the pickup.
        rb.simulated = false;
        Inventory inventory = MenuManager.Instance.inventory;
        currentAcceleration = 1;
        transform.rotation = Rotation2D.LookAt(transform, target.position);
        float timer = Time.time + 2;
        while (true)
        {
            currentAcceleration += acceleration * Time.deltaTime;
            currentAcceleration = Mathf.Max(currentAcceleration, 4);

            transform.Translate(Vector3.right * Time.deltaTime * currentAcceleration);

            transform.rotation = Rotation2D.SmoothLookAt(transform, target.position,rotationSpeed+ currentAcceleration*2);
            // Coming within 0.35 units or hitting the two-second limit both end the flight.
            if (Time.time > timer || Vector2.Distance(transform.position, target.position) < 0.35f)
            {
                if (inventory.HasSpace(Item))
                {
                    inventory.AddItem(Item, Quantity, true);
                    AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.collectDrop, target.transform);
                    Destroy(gameObject);
                    break;
                }
                else
                {
                    StopSeek();
                    break;
                }

            }
            yield return null;
        }
    }
}
