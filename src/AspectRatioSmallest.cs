/*
 * Each frame, switches an AspectRatioFitter between height-driven and width-driven fitting
 * depending on whether the canvas is narrower than the target ratio. The element therefore spans
 * the canvas's limiting dimension and stays whole on screen.
 */
using UnityEngine;
using UnityEngine.UI;

public class AspectRatioSmallest : MonoBehaviour
{
    public Canvas canvas;
    private AspectRatioFitter fitter;
    private RectTransform canvasTransform;
    private RectTransform rectTransform;

    private void Start() {
        fitter = GetComponent<AspectRatioFitter>();
        rectTransform = transform as RectTransform;
        canvasTransform = canvas.transform as RectTransform;
    }

    private void Update() {
        // Example: a 1600x900 canvas has a ratio of about 1.78, so with a target of 2 the element
        // stretches to full height and its width is derived.
        if (canvasTransform.sizeDelta.x / canvasTransform.sizeDelta.y < fitter.aspectRatio) {
            fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
            rectTransform.anchorMin = new Vector2(0.5f, 0f);
            rectTransform.anchorMax = new Vector2(0.5f, 1f);
            rectTransform.localPosition = new Vector3(rectTransform.localPosition.x, 0, rectTransform.localPosition.z);
            // A zero sizeDelta on the stretched axis makes the rect exactly span its anchors on
            // that axis; the position on that axis is centred.
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, 0);
        } else {
            fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
            rectTransform.anchorMin = new Vector2(0, 0.5f);
            rectTransform.anchorMax = new Vector2(1, 0.5f);
            rectTransform.localPosition = new Vector3(0, rectTransform.localPosition.y, rectTransform.localPosition.z);
            rectTransform.sizeDelta = new Vector2(0, rectTransform.sizeDelta.y);
        }
    }
}
