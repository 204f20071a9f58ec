/*
 * Shows a dryer's input and output slots and its drying progress. Open links the window and dryer
 * both ways, copies the dryer's two item records into UI stacks, registers with GameManager and
 * starts a per-frame progress loop. While open, the slots hold the items; Close writes them back
 * into the dryer's records before notifying the dryer. The Get and Set pairs apply the same logic
 * to each slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using MapEditor;

public class DryerWindow : Window {

    public ItemSlot toDrySlot;
    public ItemSlot dryedSlot;
    public Slider dryProgress;
    public Image icon;

    private Dryer dryer;

    public void Open(Dryer dryer)
    {
        this.dryer = dryer;
        icon.sprite = dryer.worldItem.misc.inventoryIcon;
        dryer.dryerWindow = this;

        GetToDrySlotFromDryer();
        GetDryedSlotFromDryer();

        GameManager.Instance.RegisterOpenWindow(this, dryer.transform.position);
        base.Open(false);

        StartCoroutine(DoUpdate(dryer.transform));
    }

    /// <summary>
    /// Creates a stack when the slot is empty, reuses the existing one otherwise, and destroys the
    /// slot's stack when the dryer holds nothing.
    /// </summary>
    public void GetToDrySlotFromDryer()
    {
        if (dryer.toDry != null && dryer.toDry.item != null)
        {
            if (!toDrySlot.ItemStack)
            {
                MenuManager.Instance.inventory.CreateItemStack(dryer.toDry.item, toDrySlot.transform);
                toDrySlot.ItemStack.Quantity = dryer.toDry.quantity;
            }
            else
            {
                toDrySlot.ItemStack.Item = dryer.toDry.item;
                toDrySlot.ItemStack.Quantity = dryer.toDry.quantity;
            }
        }
        else if (toDrySlot.ItemStack)
            Destroy(toDrySlot.ItemStack.gameObject);
    }

    public void SetToDrySlotToDryer()
    {
        // An empty slot clears only the item; the old quantity stays in the record.
        if (!toDrySlot.ItemStack)
            dryer.toDry.item = null;
        else
        {
            dryer.toDry.item = toDrySlot.ItemStack.Item;
            dryer.toDry.quantity = toDrySlot.ItemStack.Quantity;
        }
    }

    public void GetDryedSlotFromDryer()
    {
        if (dryer.dryed != null && dryer.dryed.item != null)
        {
            if (!dryedSlot.ItemStack)
            {
                MenuManager.Instance.inventory.CreateItemStack(dryer.dryed.item, dryedSlot.transform);
                dryedSlot.ItemStack.Quantity = dryer.dryed.quantity;
            }
            else
            {
                dryedSlot.ItemStack.Item = dryer.dryed.item;
                dryedSlot.ItemStack.Quantity = dryer.dryed.quantity;
            }
        }
        else if (dryedSlot.ItemStack)
            Destroy(dryedSlot.ItemStack.gameObject);
    }

    public void SetDryedSlotToDryer()
    {
        if (!dryedSlot.ItemStack)
            dryer.dryed.item = null;
        else
        {
            dryer.dryed.item = dryedSlot.ItemStack.Item;
            dryer.dryed.quantity = dryedSlot.ItemStack.Quantity;
        }
    }

    public override void Close()
    {
        // Coroutines, including the progress loop, stop 0.32 seconds later rather than at once.
        StartCoroutine(StopCoroutinesDelay(0.32f));
        GameManager.Instance.UnregisterOpenWindow(this);
        base.Close(false);

        // A held item whose source parent is now empty goes back there and the drag ends, so an
        // item returned to one of these slots is included in the write-back below.
        if (MenuManager.Instance.DraggingItem && MenuManager.Instance.DraggingItem.previousParent.childCount == 0)
        {
            MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.previousParent, false);
            MenuManager.Instance.SetDraggingItem(null);
        }

        SetDryedSlotToDryer();
        SetToDrySlotToDryer();

        if (dryer)
            dryer.Closed();
    }

    /// <summary>
    /// Hides the window without unregistering it, writing back the slots or notifying the dryer.
    /// </summary>
    public void SoftClose()
    {
        base.Close(false);
    }

    private IEnumerator StopCoroutinesDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        StopAllCoroutines();
    }

    private IEnumerator DoUpdate(Transform toFollow)
    {
        while (true)
        {
            if (dryer.DryTime > 0)
                dryProgress.value = Utils.Normalize(TimeManager.Instance.CurrentTime, dryer.DryTime - dryer.toDry.item.dryTime, dryer.DryTime);
            else
                dryProgress.value = 0;
            yield return null;
        }
    }

    public void ToDryChanged()
    {
        dryer.ToDryChanged();
    }

    public void ToogleActive()
    {
        dryer.ToggleActive();
    }
}
