using UnityEngine;

/// <summary>
/// Marks a field to be shown but not edited in the engine's inspector.
/// </summary>
public class ReadOnlyInspectorAttribute : PropertyAttribute
{
}
