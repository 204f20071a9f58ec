using UnityEngine;

/// <summary>
/// A held tool: its kind and the strength it breaks blocks with, and how the hands show it.
/// </summary>
[System.Serializable]
public class ToolItem : Item
{
    public ToolType toolType;
    public byte strength;
    public RenderType renderType;
    public Sprite sprite;
    public string attachmentName;
    public GameObject gameObject;
}
