/*
 * Fills its own transform with pick buttons for the category chosen by type. Liquids and entities
 * come from their own databases; the other categories are filtered from the item database. Liquids
 * need an icon, and entities need an icon and a name without "Player". Blocks need an icon and an
 * id below 2900, and decorations need a prefab. Blocks are sorted by orderId and decorations by
 * name before their buttons are made, while coverage and ore keep the database's order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace MapEditor {
public class PickList : MonoBehaviour{
    
    public PickType type;
    public GameObject itemPickPrefab, liquidPickPrefab, entityPickPrefab;
    private List<Block> blocks = new List<Block>();
    private List<Misc> misc = new List<Misc>();

	/// <summary>
	/// Init appends to blocks and misc and creates buttons on every call, so a second call would
	/// duplicate them.
	/// </summary>
	private void Start()
	{
        Init();
	}

	public enum PickType{
        Block,
        Decoration,
        Coverage,
        Ore,
        Liquid,
        Entity
    }

    public void Init(){
        if(type == PickType.Liquid){
            foreach(LiquidData liquid in LiquidDatabase.Instance.liquids.Values){
                if(liquid.icon){
                    Instantiate(liquid);
                }
            }
            // Liquid and entity pickers return here and skip the item database loop.
            return;
        }
        else if(type == PickType.Entity){
            foreach(EntityManager.EntityData entity in EntityManager.EntityDatabase.Instance.entities.Values){
                if(entity.icon && !entity.entityName.Contains("Player")){
                    Instantiate(entity);
                }
            }
            return;
        }
        foreach(Item item in ItemDatabase.Instance.items.Values){
            switch (type){
                case PickType.Block:
                    // Blocks and decorations are only collected here and instantiated after the
                    // loop, so they can be sorted first.
                    if(item is Block && item.inventoryIcon != null && item.id < 2900){
                        blocks.Add(item as Block);
                    }
                break;
                case PickType.Decoration:
                    if(item is Misc && (item as Misc).prefab != null){
                        misc.Add(item as Misc);
                    }
                break;
                case PickType.Coverage:
                    if(item is Coverage){
                        Instantiate(item);
                    }
                break;
                case PickType.Ore:
                    if(item is Ore){
                        Instantiate(item);
                    }
                break;
            }
        }
        if(type == PickType.Block){
            // OrderBy is stable, so blocks with the same orderId keep the database's order.
            blocks = blocks.OrderBy(b => b.orderId).ToList();
            foreach(Block b in blocks){
                Instantiate(b);
            }
        }
        else if(type == PickType.Decoration){
            misc = misc.OrderBy(m => m.itemName).ToList();
            foreach(Misc m in misc){
                Instantiate(m);
            }
        }
    }

    /// <summary>
    /// Each overload creates the matching prefab under this transform, keeping its local layout,
    /// and hands the data to the prefab's component.
    /// </summary>
    private void Instantiate(Item item){
        GameObject pick = Instantiate(itemPickPrefab, transform, false);
        pick.GetComponent<ItemPickMap>().SetItem(item);
    }

    private void Instantiate(LiquidData liquid){
        GameObject pick = Instantiate(liquidPickPrefab, transform, false);
        pick.GetComponent<LiquidPick>().SetLiquid(liquid);
    }

    private void Instantiate(EntityManager.EntityData entity){
        GameObject pick = Instantiate(entityPickPrefab, transform, false);
        pick.GetComponent<EntityPickMap>().SetEntity(entity);
    }
}

}
