/*
 * Shows a player attribute as a z rotation of this transform. 1 maps to 0°, 0 maps to -90°, and
 * 0.5 maps to -45°. Start subscribes to the event matching attribute, for HP, HealedHP, Stamina or
 * Food. For any other attribute value it subscribes to nothing.
 */
using UnityEngine;

public class BarMaskCircle : MonoBehaviour
{
    public CharAttribute attribute;
    public BarMaskDelayed barDelay;
    public bool beginEmpty;
    public float Percentage { get => percentage; set
        {
            percentage = value;
            transform.localEulerAngles = new Vector3(0f, 0f, -90f * (1f - percentage));
        }
    }
    private float percentage = 1;

    private void Start()
    {
        if (beginEmpty)
        {
            percentage = 0;
            transform.localEulerAngles = new Vector3(0f, 0f, -90);
        }
        if (barDelay)
            barDelay.Init(transform as RectTransform);
        switch (attribute)
        {
            case CharAttribute.HP:
                GameManager.Instance.player.Entity.EntityInfo.HpChanged += Change;
                break;
            case CharAttribute.HealedHP:
                GameManager.Instance.player.Entity.EntityInfo.Healed += Change;
                break;
            case CharAttribute.Stamina:
                GameManager.Instance.player.Entity.EntityInfo.StaminaChanged += Change;
                break;
            case CharAttribute.Food:
                GameManager.Instance.player.Entity.EntityInfo.HungerChanged += Change;
                break;

        }
    }

    public void Change(object sender, AttributeEventArgs args)
    {
        Percentage = args.Percentage;
        // Notified after rotating so the delayed bar reads the updated transform.
        if (barDelay)
            barDelay.BarChanged();
    }
}
