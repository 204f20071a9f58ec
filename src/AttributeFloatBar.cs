/*
 * Floating variant of the attribute bar. Every write to Percentage makes the CanvasGroup fully
 * visible and restarts a fade, so the bar appears on each change and then fades out. It does not
 * subscribe to anything itself; OnChange must be wired to an attribute event elsewhere.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AttributeFloatBar : MonoBehaviour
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

    public AttributeFloatBarDelay delayBar;

    public CanvasGroup group;

    public float fadeDelay;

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

            // Cancels the pending fade so each change restarts the visibility timer from full
            // alpha.
            StopAllCoroutines();
            group.alpha = 1f;
            StartCoroutine(Fade());
        }
    }

    /// <summary>
    /// Reads the old value before writing, then passes it to the optional delay bar.
    /// </summary>
    public void OnChange(object sender, AttributeEventArgs args)
    {
        float lastPercentage = Percentage;

        Percentage = args.Percentage;

        if (delayBar)
        {
            delayBar.OnBarChange(lastPercentage);
        }
    }

    IEnumerator Fade()
    {
        // An empty bar fades sooner. With fadeDelay 5, it waits 1 s at 0 or below and 5 s
        // otherwise, then alpha drops by 1 per second.
        if (Percentage <= 0f)
            yield return new WaitForSeconds(fadeDelay * 0.2f);
        else
            yield return new WaitForSeconds(fadeDelay);

        while (group.alpha > 0f)
        {
            group.alpha -= Time.deltaTime;
            yield return null;
        }
    }
}
