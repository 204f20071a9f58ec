/*
 * Calls the base tooltip only while the linked slot holds no item stack.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SlotTooltipCaller : TooltipCaller
{
    public ItemSlot slot;

    public override void CallTooltip()
    {
        if (slot.ItemStack == null)
        {
            base.CallTooltip();
        }
    }
}
