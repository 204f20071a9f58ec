/*
 * Harvests a fruit tree and replaces it with the first entry of its itemsToGrow, which is grown at
 * once. Harvest puts the drops into the city's stock, while InteractAction spawns them as pickups
 * around the tree. Both then carry an assigned NPC over to the new item, play the harvest sound
 * and destroy the old object. Init must run first to supply the world item and the TreeItem on the
 * same object.
 */
using UnityEngine;
using Spine.Unity;
using System.Collections.Generic;
using MapEditor;

public class FruitTree : MonoBehaviour, IInteractable, IHarvestable, IInspectable
{
	public bool destroyOnHarvest;
	public Misc replantItem;

	private WorldItem worldItem;
    private TreeItem tree;
    private const string l_harvest = "ui.Harvest";

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
        tree = GetComponent<TreeItem>();
    }

    public bool DestroyOnHarvest
    {
        get { return destroyOnHarvest; }
    }

    public Misc ReplantItem
    {
        get { return replantItem; }
    }

    public void Harvest(byte level)
    {
        // Needs the chunk to belong to a city, because the stock lives there.
        for (int i = 0; i < worldItem.misc.drops.Count; i++)
        {
            ItemQuantity itemQuantity = worldItem.misc.drops[i].GenerateDrop();
            worldItem.chunk.City.AddToStock(itemQuantity);
        }

        EntityManager.NPCData npcData = null;
        // CheckWorker runs first so that a link the NPC has dropped is not passed on.
        if (worldItem.IsAssignable)
        {
            worldItem.assignable.CheckWorker();
            npcData = worldItem.assignable.NPCData;
        }
        // The old item is removed before SetItem places the grown one at the same position and
        // side.
        worldItem.Remove(false, false, false);
        WorldItem grownItem = worldItem.chunk.SetItem(worldItem.x, worldItem.y, worldItem.misc.itemsToGrow[0].misc, false, worldItem.Side, true, true, true);
        grownItem.Grow();
        if (grownItem.IsAssignable)
            grownItem.assignable.Assign(npcData);

        AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.harvest, transform.position, false);
        Destroy(worldItem.gameObject);
    }

    public bool HaveInteraction
	{
		// Interaction is offered only when the item allows it and no menu tab is open.
		get { return worldItem.allowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None; }
	}
	
	public string InteractName
	{
		get { return LanguageManager.Instance.GetString(l_harvest); }
	}
	
	public void InteractAction()
    {
        int currentDropSpawnPositionLevel = 0;
        for (int i = 0; i < worldItem.misc.drops.Count; i++)
        {
            ItemQuantity itemQuantity = worldItem.misc.drops[i].GenerateDrop();
            // Creates one pickup per unit, each with its own item from ItemFactory, placed at the
            // tree's drop spots in turn. With three spots, five pickups use spots 0, 1, 2, 0, 1.
            for (int j = 0; j < itemQuantity.quantity; j++)
            {
                // Each spot is rotated by the tree's rotation, then offset by its position.
                Pickup pickup = Instantiate(GameManager.Instance.pickup, transform.rotation * tree.dropSpawnPositions[currentDropSpawnPositionLevel] + transform.position, Quaternion.identity);
                pickup.transform.eulerAngles = new Vector3(0, 0, Random.Range(30, -30));
                pickup.Item = ItemFactory.CreateFromItem(worldItem.misc.drops[i].item);
                currentDropSpawnPositionLevel++;
                if (currentDropSpawnPositionLevel >= tree.dropSpawnPositions.Count)
                    currentDropSpawnPositionLevel = 0;
            }
        }

        EntityManager.NPCData npcData = null;
        if (worldItem.IsAssignable)
        {
            worldItem.assignable.CheckWorker();
            npcData = worldItem.assignable.NPCData;
        }
        worldItem.Remove(false, false, false);
        WorldItem grownItem = worldItem.chunk.SetItem(worldItem.x, worldItem.y, worldItem.misc.itemsToGrow[0].misc, false, worldItem.Side, true, true, true);
        grownItem.Grow();
        if (grownItem.IsAssignable)
            grownItem.assignable.Assign(npcData);

        AudioManager.Instance.SpawnAndPlay(AudioManager.Instance.audioSettings.harvest, transform.position, false);
        Destroy(worldItem.gameObject);
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        InteractAction();
    }

    public void OnGeneratePickup()
    {
    }

    //Editor
    public string Title
    {
        get { return worldItem.misc.itemName; }
    }

    public void DrawInspector(Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
}
