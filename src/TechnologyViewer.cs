/*
 * Shows one technology card. Start sets the localized name and description once. Init picks the
 * icon and frame according to whether the player has this technology.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TechnologyViewer : MonoBehaviour
{
    public Technology technology;
    public Image icon;
    public Image frame;
    public Sprite inactiveFrame;
    public Sprite activeFrame;
    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI description;

    void Start()
    {
        // Keys have the form technology.<techName>.name and technology.<techName>.desc.
        nameLabel.text = LanguageManager.Instance.GetString("technology." + technology.techName + ".name");
        description.text = LanguageManager.Instance.GetString("technology." + technology.techName + ".desc");
    }

    public void Init()
    {
        // Owned technologies get the normal icon and the active frame; others get the disabled
        // icon and the inactive frame.
        if (GameManager.Instance.player.HasTechnology(technology))
        {
            icon.sprite = technology.icon;
            frame.sprite = activeFrame;
        }
        else
        {
            icon.sprite = technology.disabledIcon;
            frame.sprite = inactiveFrame;
        }
    }
}
