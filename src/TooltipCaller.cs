/*
 * Marks an object as a tooltip source; CallTooltip shows the text for langCode plus extra, and
 * does nothing when langCode is empty.
 */
using UnityEngine;

public class TooltipCaller : MonoBehaviour
{
    public string langCode;
    public string extra;

    public virtual void CallTooltip()
    {
        if(!string.IsNullOrEmpty(langCode))
        {
            Tooltip.Instance.SetTooltip(langCode, extra);
        }
    }
}
