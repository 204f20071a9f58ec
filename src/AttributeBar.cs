/*
 * Shows one of the player's attributes (HP, healed HP, stamina, food or water) as a 0 to 1 slider
 * value or image fill. With autoInit, Start subscribes OnChange to the matching EntityInfo event
 * and sets the starting value and tooltip text. OnChange then writes each new percentage, passes
 * the previous value to an optional AttributeBarDelay and sets the tooltip text to "amount /
 * total". An optional highlight image pulses while the value is at or below 0.3.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AttributeBar : MonoBehaviour
{
    public enum Type
    {
        Slider,
        Image,
    }

    public CharAttribute attribute;
    public Type type;
    public Slider slider;
    public Image image;
    /// <summary>
    /// Image whose alpha pulses while the bar is low; its alpha is set back to 0 when the value
    /// rises above the threshold.
    /// </summary>
    public Image attentionBright;

    public AttributeBarDelay delayBar;

    public TooltipCaller caller;

    /// <summary>
    /// Holds the running pulse, so it is started only once and can be stopped later.
    /// </summary>
    IEnumerator attentionCoroutine;

    /// <summary>
    /// When false, Start binds nothing and OnChange has to be subscribed elsewhere.
    /// </summary>
    public bool autoInit = true;

    /// <summary>
    /// Reads and writes slider.value or image.fillAmount, depending on type; the other component is
    /// left untouched.
    /// </summary>
    public float Percentage
    {
        get
        {
            if (type == Type.Slider)
            {
                return slider.value;
            }
            else
            {
                return image.fillAmount;
            }
        }

        set
        {
            if (type == Type.Slider)
            {
                slider.value = value;
            }
            else
            {
                image.fillAmount = value;
            }
        }
    }

    void Start()
    {
        if (autoInit)
        {
            switch (attribute)
            {
                case CharAttribute.HP:
                    GameManager.Instance.player.Entity.EntityInfo.HpChanged += OnChange;
                    Percentage = GameManager.Instance.player.Entity.EntityInfo.HpPercentage;
                    if (caller)
                        caller.extra = GameManager.Instance.player.Entity.EntityInfo.CurrentHp + " / " + GameManager.Instance.player.Entity.EntityInfo.MaxHp;

                    break;
                // Unlike the other cases, healed HP sets no tooltip text at startup.
                case CharAttribute.HealedHP:
                    GameManager.Instance.player.Entity.EntityInfo.Healed += OnChange;
                    Percentage = GameManager.Instance.player.Entity.EntityInfo.HealedHpPercentage;
                    break;
                case CharAttribute.Stamina:
                    GameManager.Instance.player.Entity.EntityInfo.StaminaChanged += OnChange;
                    Percentage = GameManager.Instance.player.Entity.EntityInfo.StaminaPercentage;
                    if (caller)
                        caller.extra = GameManager.Instance.player.Entity.EntityInfo.CurrentStamina + " / " + GameManager.Instance.player.Entity.EntityInfo.MaxStamina;

                    break;
                case CharAttribute.Food:
                    GameManager.Instance.player.Entity.EntityInfo.HungerChanged += OnChange;
                    Percentage = GameManager.Instance.player.Entity.EntityInfo.HungerPercentage;
                    if (caller)
                        caller.extra = GameManager.Instance.player.Entity.EntityInfo.CurrentHunger + " / " + GameManager.Instance.player.Entity.EntityInfo.MaxHunger;

                    break;
                case CharAttribute.Water:
                    GameManager.Instance.player.Entity.EntityInfo.ThirstChanged += OnChange;
                    Percentage = GameManager.Instance.player.Entity.EntityInfo.ThirstPercentage;
                    if (caller)
                        caller.extra = GameManager.Instance.player.Entity.EntityInfo.CurrentThirst + " / " + GameManager.Instance.player.Entity.EntityInfo.MaxThirst;

                    break;
                // Attributes not listed above are not bound.
                default:
                    break;
            }
        }
    }

    public void OnChange(object sender, AttributeEventArgs args)
    {
        // The old value is captured before the overwrite so the delay bar can start draining from
        // it.
        float lastPercentage = Percentage;

        Percentage = args.Percentage;

        if (delayBar)
        {
            delayBar.OnBarChange(lastPercentage);
        }

        if (caller)
            caller.extra = args.Amount + " / " + args.Total;

        if (attentionBright)
        {
            // The threshold is inclusive: 0.3 or 0.25 starts the pulse, while 0.31 stops it and
            // hides the highlight.
            if (Percentage <= 0.3f)
            {
                // Later decreases while the bar is still low keep the existing pulse instead of
                // starting another one.
                if(attentionCoroutine == null)
                {
                    attentionCoroutine = AttentionBrightAnim();
                    StartCoroutine(attentionCoroutine);
                }
            }
            else
            {
                if (attentionCoroutine != null)
                {
                    StopCoroutine(attentionCoroutine);
                    attentionCoroutine = null;
                    var color = attentionBright.color;
                    color.a = 0f;
                    attentionBright.color = color;
                }
            }
        }
    }

    /// <summary>
    /// Alpha rises and falls by 2 per second, starting from the image's current alpha, so each half
    /// of a pulse takes about 0.5 s.
    /// </summary>
    IEnumerator AttentionBrightAnim()
    {
        var color = attentionBright.color;

        while (true)
        {
            while (color.a < 1f)
            {
                color.a += Time.deltaTime * 2f;
                attentionBright.color = color;
                yield return null;
            }

            while (color.a > 0f)
            {
                color.a -= Time.deltaTime * 2f;
                attentionBright.color = color;
                yield return null;
            }
        }
    }
}
