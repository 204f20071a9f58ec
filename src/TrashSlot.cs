/*
 * A slot that swaps what it holds for the dragged item. Clicking while dragging destroys the
 * current stack, parents the dragged item here and ends the drag. Clicking with nothing dragged
 * picks up the held stack.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TrashSlot : ItemSlot
{
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (MenuManager.Instance.DraggingItem)
        {
            if(ItemStack)
            {
                Destroy(ItemStack.gameObject);
            }
            MenuManager.Instance.DraggingItem.transform.SetParent(transform, false);
            MenuManager.Instance.SetDraggingItem(null, transform);
        }
        else
        {
            if (ItemStack)
            {
                MenuManager.Instance.SetDraggingItem(ItemStack, transform);
            }
        }
    }
}
