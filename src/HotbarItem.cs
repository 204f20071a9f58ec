/*
 * Swaps a hotbar button's image and highlighted sprite between selected and unselected looks;
 * Awake captures the unselected sprites from the scene setup so Unselect can restore them.
 */
using UnityEngine;
using UnityEngine.UI;

public class HotbarItem : MonoBehaviour {

    public Button button;
    public Image image;
    public Sprite selectedSprite;
    public Sprite selectedHighlighted;

    private Sprite unselectedHighlighted;
    private Sprite unselectedSprite;
    private bool selected;

    public bool IsSelected
    {
        get { return selected; }
    }

    void Awake()
    {
        unselectedSprite = image.sprite;
        unselectedHighlighted = button.spriteState.highlightedSprite;
    }

    public void Select()
    {
        selected = true;
        image.sprite = selectedSprite;
        // SpriteState is a struct, so it is copied, edited and assigned back.
        SpriteState state = button.spriteState;
        state.highlightedSprite = selectedHighlighted;
        button.spriteState = state;
    }

    public void Unselect()
    {
        selected = false;
        image.sprite = unselectedSprite;
        SpriteState state = button.spriteState;
        state.highlightedSprite = unselectedHighlighted;
        button.spriteState = state;
    }
}
