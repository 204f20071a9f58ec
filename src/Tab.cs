/*
 * Switches a tab button between its active and inactive looks and shows or hides the tab's own
 * panel. ColorTint mode only tints the button Image. SpriteSwap mode changes both the base sprite
 * and the Button's highlighted sprite. The optional icon and label follow in either mode.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Tab : MonoBehaviour
{
    public Category category;

    public enum TabButtonTransition
    {
        SpriteSwap,
        ColorTint,
    }

    public TabButtonTransition transition;

    public Sprite activeSprite;
    public Sprite inactiveSprite;
    public Sprite activeHighlighted;
    public Sprite inactiveHighlighted;

    public Color activeColor;
    public Color inactiveColor;

    public bool sharePanel;

    public RectTransform tabPanel;

    public Image icon;
    public Sprite activeIcon;
    public Sprite inactiveIcon;

    public TextMeshProUGUI nameLabel;

    [HideInInspector]
    public Window parentWindow;
    Image image;

    Button button;

    void Awake()
    {
        image = GetComponent<Image>();
        button = GetComponent<Button>();
    }

    public void SetActive()
    {
        if (transition == TabButtonTransition.ColorTint)
        {
            image.color = activeColor;
        }
        else
        {
            image.sprite = activeSprite;
            // SpriteState is a struct, so the copy is edited and then assigned back for the Button
            // to use the new highlight.
            SpriteState newSpriteState = button.spriteState;
            newSpriteState.highlightedSprite = activeHighlighted;
            button.spriteState = newSpriteState;
        }

        if (icon != null)
        {
            icon.sprite = activeIcon;
        }

        if (nameLabel != null)
        {
            // The label takes activeColor or inactiveColor in both transition modes.
            nameLabel.color = activeColor;
        }

        // Only activation notifies the parent window; SetInactive does not call it.
        parentWindow.SetActiveTab(this);

        // A tab with sharePanel set never toggles tabPanel in either method.
        if (!sharePanel)
            tabPanel.gameObject.SetActive(true);
    }
    public void SetInactive()
    {
        if (transition == TabButtonTransition.ColorTint)
        {
            image.color = inactiveColor;
        }
        else
        {
            image.sprite = inactiveSprite;
            SpriteState newSpriteState = button.spriteState;
            newSpriteState.highlightedSprite = inactiveHighlighted;
            button.spriteState = newSpriteState;
        }

        if (icon != null)
        {
            icon.sprite = inactiveIcon;
        }

        if (nameLabel != null)
        {
            nameLabel.color = inactiveColor;
        }

        if (!sharePanel)
            tabPanel.gameObject.SetActive(false);
    }
}
