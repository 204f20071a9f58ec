/*
 * Mirrors a cooker's fuel, input and output stores into three UI item slots while the window is
 * open, and writes them back when it closes. Open binds the cooker, gives it a reference back to
 * this window, copies each store into its slot, registers the window at the cooker's position and
 * starts a per-frame coroutine that shows fuel time left and cooking progress. Close copies the
 * slots back into the cooker and notifies it, and the coroutine is stopped only after a short
 * delay. The button lights or puts out the fire.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CookerWindow : Window
{
    public ItemSlot fuelSlot;
    public ItemSlot toCookSlot;
    public ItemSlot cookedSlot;
    public TextMeshProUGUI timeLabel;
    public TextMeshProUGUI buttonLabel;
    public Button button;
    public Slider cookProgress;
    public Image icon;

    /// <summary>
    /// Set by Open and read by every other method, so none of them may run before Open.
    /// </summary>
    private Cooker cooker;

    private const string l_lightFire = "ui.LightFire";
    private const string l_putOutFire = "ui.PutOutFire";

    public void Open(Cooker cooker)
    {
        this.cooker = cooker;

        icon.sprite = cooker.worldItem.misc.inventoryIcon;

        timeLabel.text = string.Empty;

        cooker.cookerWindow = this;

        GetFuelSlotFromCooker();
        GetToCookSlotFromCooker();
        GetCookedSlotFromCooker();

        GameManager.Instance.RegisterOpenWindow(this, cooker.transform.position);

        base.Open(false);

        UpdateButton();

        // DoUpdate never ends on its own; only the delayed StopAllCoroutines started by Close
        // stops it.
        StartCoroutine(DoUpdate(cooker.transform));
    }

    /// <summary>
    /// An existing stack is reused by overwriting its item and quantity. A new stack is created
    /// only when the slot is empty, and the slot's stack is destroyed when the cooker holds no fuel
    /// item. The line after CreateItemStack relies on the new stack being reachable through
    /// fuelSlot.ItemStack at once.
    /// </summary>
    public void GetFuelSlotFromCooker()
    {
        if (cooker.fuel != null && cooker.fuel.item != null)
        {
            if (!fuelSlot.ItemStack)
            {
                MenuManager.Instance.inventory.CreateItemStack(cooker.fuel.item, fuelSlot.transform);
                fuelSlot.ItemStack.Quantity = cooker.fuel.quantity;
            }
            else
            {
                fuelSlot.ItemStack.Item = cooker.fuel.item;
                fuelSlot.ItemStack.Quantity = cooker.fuel.quantity;
            }
        }
        else 
        {
            if (fuelSlot.ItemStack)
                Destroy(fuelSlot.ItemStack.gameObject);
        }
    }

    /// <summary>
    /// An empty slot clears only the item; the cooker's previous quantity is left as it was.
    /// </summary>
    public void SetFuelSlotToCooker()
    {
        if (!fuelSlot.ItemStack)
        {
            cooker.fuel.item = null;
        }
        else
        {
            cooker.fuel.item = fuelSlot.ItemStack.Item;
            cooker.fuel.quantity = fuelSlot.ItemStack.Quantity;
        }
    }

    /// <summary>
    /// Same rules as GetFuelSlotFromCooker, applied to the store of items waiting to be cooked.
    /// </summary>
    public void GetToCookSlotFromCooker()
    {
        if (cooker.toCook != null && cooker.toCook.item != null)
        {
            if (!toCookSlot.ItemStack)
            {
                MenuManager.Instance.inventory.CreateItemStack(cooker.toCook.item, toCookSlot.transform);
                toCookSlot.ItemStack.Quantity = cooker.toCook.quantity;
            }
            else
            {
                toCookSlot.ItemStack.Item = cooker.toCook.item;
                toCookSlot.ItemStack.Quantity = cooker.toCook.quantity;
            }
        }
        else
        {
            if (toCookSlot.ItemStack)
                Destroy(toCookSlot.ItemStack.gameObject);
        }
    }

    public void SetToCookSlotToCooker()
    {
        if (!toCookSlot.ItemStack)
        {
            cooker.toCook.item = null;
        }
        else
        {
            cooker.toCook.item = toCookSlot.ItemStack.Item;
            cooker.toCook.quantity = toCookSlot.ItemStack.Quantity;
        }
    }
    
    public void GetCookedSlotFromCooker()
    {
        if (cooker.cooked != null && cooker.cooked.item != null)
        {
            if (!cookedSlot.ItemStack)
            {
                MenuManager.Instance.inventory.CreateItemStack(cooker.cooked.item, cookedSlot.transform);
                cookedSlot.ItemStack.Quantity = cooker.cooked.quantity;
            }
            else
            {
                cookedSlot.ItemStack.Item = cooker.cooked.item;
                cookedSlot.ItemStack.Quantity = cooker.cooked.quantity;
            }
        }
        else
        {
            if (cookedSlot.ItemStack)
                Destroy(cookedSlot.ItemStack.gameObject);
        }
    }

    public void SetCookedSlotToCooker()
    {
        if (!cookedSlot.ItemStack)
        {
            cooker.cooked.item = null;
        }
        else
        {
            cooker.cooked.item = cookedSlot.ItemStack.Item;
            cooker.cooked.quantity = cookedSlot.ItemStack.Quantity;
        }
    }

    public override void Close()
    {
        // DoUpdate keeps refreshing for 0.32 s of scaled time, then every coroutine on this window
        // is stopped, the delay coroutine included.
        StartCoroutine(StopCoroutinesDelay(.32f));
        GameManager.Instance.UnregisterOpenWindow(this);
        base.Close(false);

        // A stack still being dragged goes back to the slot it came from when that slot is empty,
        // before the slots are read back into the cooker.
        if (MenuManager.Instance.DraggingItem)
        {
            if (MenuManager.Instance.DraggingItem.previousParent.childCount == 0)
            {
                MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.previousParent, false);
                MenuManager.Instance.SetDraggingItem(null);
            }
        }

        SetFuelSlotToCooker();
        SetCookedSlotToCooker();
        SetToCookSlotToCooker();

        if (cooker)
            cooker.Closed();
    }

    /// <summary>
    /// Hides the window without writing the slots back, unregistering it or stopping DoUpdate.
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
            // Time left is what remains of the burning fuel (FuelTime treated as an end time,
            // counted only when positive) plus CalculateFuelTime. Example: FuelTime 130,
            // CurrentTime 100 and CalculateFuelTime 3600 give 3630 s, shown as 01:00:30;
            // TimeSpan.Hours wraps after 24 hours.
            float fuelTime = (cooker.FuelTime > 0 ? (float)(cooker.FuelTime - TimeManager.Instance.CurrentTime) : 0) + (float)cooker.CalculateFuelTime();

            if (fuelTime > 0)
            {
                TimeSpan time = TimeSpan.FromSeconds(fuelTime);

                timeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
            }
            else
                timeLabel.text = string.Empty;

            // The bar spans from CookTime minus the input item's cookTime up to CookTime, so
            // CookTime 200 and cookTime 50 give the range 150 to 200. A CookTime of zero or less
            // shows an empty bar.
            if (cooker.CookTime > 0)
                cookProgress.value = Utils.Normalize(TimeManager.Instance.CurrentTime, cooker.CookTime - ((Consumable)cooker.toCook.item).cookTime, cooker.CookTime);
            else
                cookProgress.value = 0f;

            yield return null;
        }
    }

    public void UpdateButton()
    {
        if (cooker.worldItem.active)
            buttonLabel.text = LanguageManager.Instance.GetString(l_putOutFire);
        else
            buttonLabel.text = LanguageManager.Instance.GetString(l_lightFire);

        // A burning cooker can always be put out; an unlit one can be lit only when it has fuel.
        button.interactable = cooker.worldItem.active || cooker.HaveFuel();
    }

    public void ToCookChanged()
    {
        cooker.ToCookChanged();
    }

    public void ToogleActive()
    {
        cooker.ToggleActive();
        UpdateButton();
    }

}
