// Stand-in for the GUIColorPicker colour picker component: holds its colour and reports changes.
using System;
using UnityEngine;

public class GUIColorPicker : MonoBehaviour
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
}
