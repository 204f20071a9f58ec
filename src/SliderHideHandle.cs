/*
 * Fades a slider's handle according to the slider value. At or below startVisibility, alpha goes
 * from minAlpha toward maxAlpha over start to startVisibility. Above it, alpha goes from maxAlpha
 * toward minAlpha over endVisibility to end. Utils.NormalizeClamped supplies the fraction.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderHideHandle : MonoBehaviour
{
    public float startVisibility = .02f;
    public float endVisibility = .98f;
    public float start = 0;
    public float end = 1;

    public float minAlpha = 0;

    public float maxAlpha = 1;

    public Image handle;
    public Slider slider;

    public void OnChangeValue()
    {
        if (slider && handle)
        {
            Color c = handle.color;
            if (slider.value <= startVisibility)
            {
                c.a = Mathf.Lerp(minAlpha, maxAlpha, Utils.NormalizeClamped(slider.value, start, startVisibility));
            }
            else
                c.a = Mathf.Lerp(maxAlpha, minAlpha, Utils.NormalizeClamped(slider.value, endVisibility, end));

            handle.color = c;
        }
    }
}
