/*
 * Window for a heater's fuel slot, remaining burn time and light or put-out button. Open links
 * both ways, copies the heater's fuel into a UI stack, registers with GameManager and starts a
 * per-frame timer loop; the heater pushes fuel changes back through GetSlotFromHeater and
 * UpdateButton. Close resolves any held item, writes the slot back into the heater and calls
 * Heater.Closed.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeaterWindow : Window {

    public ItemSlot fuelSlot;
    public TextMeshProUGUI timeLabel;
    public TextMeshProUGUI buttonLabel;
    public Button button;
    public Image icon;

    private Heater heater;
    private const string l_lightFire = "ui.LightFire";
    private const string l_putOutFire = "ui.PutOutFire";

    public void Open(Heater heater)
    {
        this.heater = heater;
        icon.sprite = heater.worldItem.misc.inventoryIcon;
        timeLabel.text = "";
        heater.heaterWindow = this;
        GetSlotFromHeater();

        GameManager.Instance.RegisterOpenWindow(this, heater.transform.position);
        base.Open(false);

        UpdateButton();
        StartCoroutine(DoUpdate(heater.transform));
    }

    public void GetSlotFromHeater()
    {
        if (heater.fuel != null && heater.fuel.item != null)
        {
            if (!fuelSlot.ItemStack)
            {
                MenuManager.Instance.inventory.CreateItemStack(heater.fuel.item, fuelSlot.transform);
                fuelSlot.ItemStack.Quantity = heater.fuel.quantity;
            }
            else
            {
                fuelSlot.ItemStack.Item = heater.fuel.item;
                fuelSlot.ItemStack.Quantity = heater.fuel.quantity;
            }
        }
        else if (fuelSlot.ItemStack)
            Destroy(fuelSlot.ItemStack.gameObject);
    }

    public void SetSlotToHeater()
    {
        // An empty slot clears the item but leaves the quantity.
        if (!fuelSlot.ItemStack)
            heater.fuel.item = null;
        else
        {
            heater.fuel.item = fuelSlot.ItemStack.Item;
            heater.fuel.quantity = fuelSlot.ItemStack.Quantity;
        }
    }

    public override void Close()
    {
        // Coroutines, including the timer loop, stop 0.32 seconds later rather than at once.
        StartCoroutine(StopCoroutinesDelay(0.32f));
        GameManager.Instance.UnregisterOpenWindow(this);
        base.Close(false);

        if (MenuManager.Instance.DraggingItem && MenuManager.Instance.DraggingItem.previousParent.childCount == 0)
        {
            MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.previousParent, false);
            MenuManager.Instance.SetDraggingItem(null);
        }

        SetSlotToHeater();

        if (heater)
            heater.Closed();
    }

    /// <summary>
    /// Hides without unregistering, writing back the slot or notifying the heater.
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
            // Remaining time is what is left of the burning unit plus all unburned fuel; e.g. 30 s
            // left with 3 units of 60 s at burnSpeed 1 gives 210 s, shown as 00:03:30.
            float time = (float)(heater.FuelTime > 0 ? heater.FuelTime - TimeManager.Instance.CurrentTime : 0) + heater.CalculateFuelTime();
            if (time > 0) {
                TimeSpan t = TimeSpan.FromSeconds(time);
                timeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);
            }
            else {
                timeLabel.text = "";
            }
            yield return null;
        }
    }

    public void UpdateButton()
    {
        if (heater.worldItem.active)
            buttonLabel.text = LanguageManager.Instance.GetString(l_putOutFire);
        else
            buttonLabel.text = LanguageManager.Instance.GetString(l_lightFire);
        // Lighting is only offered with fuel in the slot; putting out is always allowed.
        button.interactable = heater.worldItem.active || heater.HaveFuel();
    }

    /// <summary>
    /// Refreshes the button here because Deactivate updates it but a successful light does not.
    /// </summary>
    public void ToogleActive()
    {
        heater.ToggleActive();
        UpdateButton();
    }
}
