/*
 * Displays one status-effect icon with its tooltip and plays its Show, Hide or Normal animation
 * state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class StatusEffectViewer : MonoBehaviour
{
    public Image image;
    public Animator anim;
    public TooltipCaller caller;

    StatusEffectID id;
    /// <summary>
    /// Setting the ID looks up the icon in the status database and uses the enum's name as the
    /// tooltip's language code.
    /// </summary>
    public StatusEffectID ID
    {
        set
        {
            id = value;
            image.sprite = StatusDatabase.Instance.statusEffects[id].icon;
            caller.langCode = id.ToString();
        }
        get
        {
            return id;
        }
    }

    public void Show()
    {
        anim.Play("Show");
    }
    public void Hide()
    {
        anim.Play("Hide");
    }
    public void PlayNormal()
    {
        anim.Play("Normal");
    }
}
