// Stand-in for the GUIColorPicker colour picker component: holds its colour and reports changes. A press or drag on its
// rectangle picks the colour there: hue across, brightness up, full saturation.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class GUIColorPicker : MonoBehaviour, IPointerDownHandler, IDragHandler
{
    private Color color = Color.white;
    private Action<Color> onValueChange;

    public Color Color
    {
        get { return color; }
        set
        {
            color = value;
            if (onValueChange != null)
                onValueChange(color);
        }
    }

    public void SetOnValueChangeCallback(Action<Color> callback)
    {
        onValueChange = callback;
    }

    public void OnPointerDown(PointerEventData eventData) { Pick(eventData.position); }

    public void OnDrag(PointerEventData eventData) { Pick(eventData.position); }

    void Pick(Vector2 screenPoint)
    {
        RectTransform rt = (RectTransform)transform;
        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screenPoint, null, out local)) return;
        Rect r = rt.rect;
        Color = Color.HSVToRGB(Mathf.Clamp01((local.x - r.xMin) / r.width), 1f, Mathf.Clamp01((local.y - r.yMin) / r.height));
    }
}
