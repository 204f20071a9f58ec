/*
 * Same trailing drain as AttributeBarDelay, paired with AttributeFloatBar. Decreases jump this
 * slider to the old value, wait initialDelay, then drain by speed per second until it meets the
 * main bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class AttributeFloatBarDelay : MonoBehaviour
{
    public float speed = 1f;
    public float initialDelay;
    public AttributeFloatBar bar;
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

    public void OnBarChange(float lastPercentage)
    {
        // Only the getter of bar.Percentage is used here, so checking it does not restart the
        // float bar's fade.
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
            // For example, with speed 2 a drop from 1.0 to 0.4 drains in about 0.3 s after the
            // delay.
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
