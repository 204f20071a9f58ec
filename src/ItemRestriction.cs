using UnityEngine;

/// <summary>
/// Slot filter: a slot with a restriction only takes the dragged item when CheckRestriction is
/// true.
/// </summary>
public abstract class ItemRestriction : MonoBehaviour
{
    public abstract bool CheckRestriction();
}
