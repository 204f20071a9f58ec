/*
 * Makes a world item a physics body that falls, deals damage scaled by its speed, then disappears.
 * Start wires up the hit box and turns simulation on for active items outside the map editor;
 * Activate can turn it on later. Once Update sees the body moving faster than
 * minVelocityToDestroy, DoDestroy starts a single time.
 */
using MapEditor;
using UnityEngine;

public class FallProjectile : MonoBehaviour, ICustomActivation, IInspectable
{
    public float damageMultiplier = 1f;

    public float minVelocityToDoDamage = 5f;
    public float minVelocityToDestroy = 1f;
    public bool destroyWorldItemAfterFall = true;
    public SFX hitSound;
    public WorldItem worldItem;

    private Rigidbody2D rb;
    private EntityManager.HitBox hitBox;
    private SpriteRenderer sr;
    private DamageInfo damageInfo;

    private int collisionCount;
    private bool destroyStarted;

    private void Start()
    {
        sr = GetComponent<SpriteRenderer>();

        rb = GetComponent<Rigidbody2D>();
        hitBox = GetComponent<EntityManager.HitBox>();
        hitBox.Hit += OnHit;

        damageInfo = DamageInfoFactory.Create(0, DamageType.Physical, null, HitPower.Strong, hitSound);

        // Physics stays off in the map editor and for inactive items until Activate is called.
        if (worldItem.active && SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor)
        {
            rb.simulated = true;
        }
    }

    private void Update()
    {
        // destroyStarted makes this fire only once, however long the body keeps moving.
        if (rb.IsAwake() && !destroyStarted)
        {
            if (rb.velocity.magnitude > minVelocityToDestroy)
            {
                destroyStarted = true;
                StartCoroutine(DoDestroy());
            }
        }
    }

    private void OnHit(Collider2D collider, EntityManager.HurtBox hurtBox)
    {
        float v = rb.velocity.magnitude;

        // Damage scales with impact speed: speed 7.2 with multiplier 1 gives CeilToInt(7.2) = 8.
        // With the defaults, damage is dealt only at speed 5 or more.
        damageInfo.Damage = Mathf.CeilToInt(v * damageMultiplier);
        hitBox.UpdateDamageInfo(damageInfo);
        hitBox.doDamage = v >= minVelocityToDoDamage;
    }

    private System.Collections.IEnumerator DoDestroy()
    {
        MapBlockData data;

        // Removes the item through the map when the map has data at its planet position; otherwise
        // the WorldItem removes itself.
        if (Region.Instance.map != null && Region.Instance.map.TryGetMapBlockData(Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y), out data))
        {
            Region.Instance.map.RemoveItem(worldItem, false, false);
        }
        else
        {
            worldItem.Remove(false, false, true);
        }

        // Polls once a second until the body is fully at rest, then waits five more seconds.
        while (rb.velocity.magnitude > 0)
        {
            yield return new WaitForSeconds(1f);
        }

        yield return new WaitForSeconds(5f);

        Color c = sr.color;

        while (sr.color.a > 0f)
        {
            // Alpha drops by the frame time, so a fully opaque sprite fades out in about one
            // second.
            c.a -= Time.deltaTime;
            sr.color = c;
            yield return null;
        }

        Destroy(gameObject);
    }

    public bool Activate(bool markToSave)
    {
        // rb is null until Start runs, so calling Activate earlier only returns true.
        if (rb != null)
        {
            rb.simulated = true;
        }

        return true;
    }

    public void Deactivate(bool markToSave)
    {
        rb.simulated = false;
    }

    /// IInspectable

    public string Title
    {
        get
        {
            return worldItem.misc.itemName;
        }
    }

    public void DrawInspector(Inspector inspector)
    {
        inspector.AddField(worldItem, "active");
    }
}
