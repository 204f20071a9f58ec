/*
 * Trails a reference bar's width. When the reference grows, this bar matches it at once. When it
 * shrinks, this bar shows endImage, waits 0.4 s, then narrows by speed units per second. Init must
 * be called first to set refBar. The changing flag keeps at most one shrink coroutine running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BarMaskDelayed : MonoBehaviour
{
    public float speed = 1f;
    public Image endImage;
    private bool changing;
    private RectTransform rectTransform;
    private RectTransform refBar;

    public void Init(RectTransform refBar)
    {
        this.refBar = refBar;
        rectTransform = transform as RectTransform;
        rectTransform.sizeDelta = refBar.sizeDelta;
        endImage.enabled = false;
    }

    public void BarRefresh()
    {
        // Cancels an active shrink and clears changing so later BarChanged calls can start a new
        // one.
        StopAllCoroutines();
        changing = false;
        rectTransform.sizeDelta = refBar.sizeDelta;
    }

    public void BarChanged()
    {
        if (refBar.sizeDelta.x > rectTransform.sizeDelta.x)
            rectTransform.sizeDelta = refBar.sizeDelta;
        else
            if (!changing && refBar.sizeDelta.x < rectTransform.sizeDelta.x)
            StartCoroutine(BarChangeDelayed());
    }

    private IEnumerator BarChangeDelayed()
    {
        changing = true;
        endImage.enabled = true;
        yield return new WaitForSeconds(.4f);
        while (true)
        {
            // The last step snaps to the reference size rather than overshooting it. Example:
            // speed 100 at 60 fps shrinks about 1.67 units per frame.
            if (rectTransform.sizeDelta.x - Time.deltaTime * speed <= refBar.sizeDelta.x)
            {
                rectTransform.sizeDelta = refBar.sizeDelta;
                endImage.enabled = false;
                changing = false;
                yield break;
            }
            else
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x - Time.deltaTime * speed, rectTransform.sizeDelta.y);
            yield return null;
        }
    }
}
