/*
 * A clock interactable whose only action makes the player speak the current time.
 */
using UnityEngine;

public class Clock : MonoBehaviour, IInteractable
{
    private WorldItem worldItem;

    private const string l_SeeHours = "ui.SeeHours";

    public string InteractName
    {
        get
        {
            return LanguageManager.Instance.GetString(l_SeeHours);
        }
    }

    public bool HaveInteraction
    {
        get
        {
            // The clock is available whenever interaction is allowed and no menu tab is open; it
            // has no in-use state.
            if (!worldItem.allowInteraction || MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
                return false;
            else
                return true;        
        }
    }

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }
    
    public void InteractAction()
    {
        // Takes the localized "Hours Text" string and swaps its #1 placeholder for TimeManager's
        // time string before the player speaks it.
        GameManager.Instance.player.Entity.DialogueController.Speak(LanguageManager.Instance.GetString("Hours Text").Replace("#1", TimeManager.Instance.GetTimeString()), null, true);
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        
    }

    public void OnGeneratePickup()
    {
        
    }
}
