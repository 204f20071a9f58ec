/*
 * Draws a trailing bar behind an AttributeBar to show recently lost value. On a decrease it jumps
 * to the old value, waits initialDelay, then drains by speed per second until it reaches the main
 * bar, showing the handle meanwhile.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AttributeBarDelay : MonoBehaviour
{
    public float speed = 1f;
    public float initialDelay;
    public AttributeBar bar;
    public Slider slider;

    public Image handle;

    bool changing;

    public float Percentage
    {
        get
        {
            return slider.value;
        }

        set
        {
            slider.value = value;
        }
    }

    void Start()
    {
        handle.enabled = false;
    }

    /// <summary>
    /// Only decreases start a drain. Further drops during a drain just make the running loop go
    /// lower, because it compares against the bar's live value.
    /// </summary>
    public void OnBarChange(float lastPercentage)
    {
        if (bar.Percentage < lastPercentage)
        {
            if (!changing)
            {
                Percentage = lastPercentage;
                StartCoroutine(Change());
            }
        }
    }

    IEnumerator Change()
    {
        changing = true;
        handle.enabled = true;
        yield return new WaitForSeconds(initialDelay);

        while (true)
        {
            // With speed 1 and a drop from 0.8 to 0.5, the drain takes about 0.3 s after the
            // initial delay.
            Percentage -= Time.deltaTime * speed;
            if (Percentage <= bar.Percentage)
            {
                handle.enabled = false;
                changing = false;
                break;
            }
            yield return null;
        }
    }
}
