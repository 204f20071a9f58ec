/*
 * Keeps a Toggle in step with one map editor layer's visibility in both directions. A click sets
 * the layer, and manager events reset the toggle. Normal and highlighted colours switch between
 * the on and off pairs.
 */
using UnityEngine.UI;
using UnityEngine;
using MapEditor;

[RequireComponent(typeof(Toggle))]
public class LayerToggle : MonoBehaviour
{
    public ChunkRenderer.SortingLayer layer;

    public Color off = Color.white;
    public Color offHigh = Color.white;

    public Color on = Color.white;
    public Color onHigh = Color.white;

    Toggle toggle;
    void Start()
    {
        toggle = GetComponent<Toggle>();

        // Syncing before the listener is added keeps this first isOn assignment from calling
        // SetLayerVisibility back.
        OnLayerVisibilityChanged();
        toggle.onValueChanged.AddListener(OnValueChanged);
        MapEditorManager.Instance.OnLayerVisibilityChanged += OnLayerVisibilityChanged;
    }

    public void OnLayerVisibilityChanged()
    {
        toggle.isOn = MapEditorManager.Instance.GetLayerVisibility(layer);
        AdjustColors(toggle.isOn);
    }
    public void OnValueChanged(bool isOn)
    {
        AdjustColors(isOn);
        MapEditorManager.Instance.SetLayerVisibility(layer, isOn);
    }
    private void AdjustColors(bool isOn)
    {
        ColorBlock colors = toggle.colors;
        if (isOn)
        {
            colors.normalColor = on;
            colors.highlightedColor = onHigh;
        }
        else
        {
            colors.normalColor = off;
            colors.highlightedColor = offHigh;
        }

        toggle.colors = colors;
    }
}
