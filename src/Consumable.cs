/*
 * Item subtype that applies a list of effects to an entity, may spawn a particle and may grant a
 * follow-up item. Copy builds a duplicate through CopyValues.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Consumable : Item
{
    public enum ConsumableType
    {
        Food,
        Drink,
        RealFood
    }

    public ConsumableType type;
    public RenderType renderType;
    public Sprite sprite;

    public string attachmentName;
    public GameObject gameObject;

    public Item itemOnUse;
    public float itemOnUseChance;

    public Item itemOnCook;

    public float cookTime;
    public List<ConsumableEffect> effects = new List<ConsumableEffect>();

    public Particle particleOnUse;

    public bool CanUse(EntityManager.Entity entity)
    {
        // A dead entity is the only case that rejects use.
        if (entity.CurrentState == EntityManager.Entity.State.Dead)
        {
            return false;
        }

        return true;
    }

    public void Use(EntityManager.Entity entity)
    {
        // Each effect rolls its own probability inside ConsumableEffects.Use, so one use can apply
        // some effects and skip others.
        for (int i = 0; i < effects.Count; i++)
        {
            ConsumableEffects.Use(effects[i], entity);
        }

        if (particleOnUse)
        {
            var p = ParticleManager.Instance.Spawn(particleOnUse, entity.transform);
            p.Play();
        }

        // The extra item goes to the shared inventory menu, not to the entity. For example, an
        // itemOnUseChance of 0.25 passes when Random.value is at most 0.25.
        if (itemOnUse && Random.value <= itemOnUseChance)
        {
            MenuManager.Instance.inventory.AddItem(itemOnUse, 1, true);
        }
    }

    public override Category Category
    {
        // Category is fixed to All, and assignments are ignored.
        get { return Category.All; }
        set { }
    }

    public override Item Copy()
    {
        Item item = CreateInstance<Consumable>();
        CopyValues(item);

        return item;
    }

    protected override void CopyValues(Item item)
    {
        // Copies the base fields first, then this subtype's fields. effects is assigned, not
        // cloned, so the copy and the source share one list.
        base.CopyValues(item);

        (item as Consumable).effects = effects;
        (item as Consumable).renderType = renderType;
        (item as Consumable).sprite = sprite;
        (item as Consumable).attachmentName = attachmentName;
        (item as Consumable).gameObject = gameObject;
        (item as Consumable).itemOnUse = itemOnUse;
        (item as Consumable).itemOnUseChance = itemOnUseChance;
        (item as Consumable).itemOnCook = itemOnCook;
        (item as Consumable).cookTime = cookTime;
        (item as Consumable).type = type;
        (item as Consumable).particleOnUse = particleOnUse;
    }
}
