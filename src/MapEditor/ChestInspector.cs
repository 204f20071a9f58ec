/*
 * Inspector section listing a chest's spawn items. Set stores the world item and its planet
 * position and adds one pooled ChestSlot per itemsToSpawn entry. AddItem appends a new entry and
 * opens item selection for its slot. Resave writes the item back to the map at the stored
 * position.
 */
using EntityManager;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class ChestInspector : MonoBehaviour, IDrawer
    {
        public RectTransform content;
        public RectTransform addButton;

        WorldItem worldItem;

        public WorldItem WorldItem
        {
            get
            {
                return worldItem;
            }
        }

        Vector2i planetPosition;

        public void Set(WorldItem worldItem)
        {
            this.worldItem = worldItem;
            // Computed once here, so every Resave uses the position the item had when it was
            // inspected.
            planetPosition = Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y);

            if (worldItem.itemsToSpawn != null)
            {
                for (int i = 0; i < worldItem.itemsToSpawn.Count; i++)
                {
                    var cs = Inspector.Instance.GetDrawer<ChestSlot>(content);

                    // Keeps the add button after the slots, since each slot finds its entry by
                    // sibling index.
                    addButton.SetAsLastSibling();

                    cs.chestInspector = this;

                    cs.Evaluate();
                }
            }
        }

        public void AddItem()
        {
            if (worldItem.itemsToSpawn == null)
            {
                worldItem.itemsToSpawn = new List<ItemIdContainer>();
            }

            // If selection is then canceled, the slot's Evaluate checks this entry's id, and an id
            // of 0 removes it again.
            worldItem.itemsToSpawn.Add(new ItemIdContainer());

            var cs = Inspector.Instance.GetDrawer<ChestSlot>(content);

            addButton.SetAsLastSibling();

            cs.chestInspector = this;

            cs.ChangeItem();
        }

        public void Resave()
        {
            Region.Instance.map.ResaveItem(worldItem, planetPosition);
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

        public string FieldName
        {
            get
            {
                return "Chest";
            }
        }
    }
}
