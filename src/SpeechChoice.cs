/*
 * One clickable row in a SpeechBubble's choice list. Init places the row under the bubble's
 * choicesTransform, resets it to the unselected look and shows it through the animator's Show flag
 * after a delay. Hovering swaps the sprite and text colour. A click passes the row's index to its
 * bubble, which forwards it to Dialogue.SelectChoice.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SpeechChoice : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler
{
    public Color selectedTextColor = Color.white;
    public Color unselectedTextColor = Color.white;
    public Image background;
    public Sprite selectedSprite;
    public Sprite unselectedSprite;
    public TextMeshProUGUI text;
    public Animator anim;

    [HideInInspector] public SpeechBubble bubble;
    /// <summary>
    /// Position of this row in the choices array, passed on as the branch number.
    /// </summary>
    [HideInInspector] public int index;



    public void Init(SpeechBubble bubble, string text, int index, float showDelay)
    {
        this.bubble = bubble;
        this.text.text = text;
        this.index = index;
        background.sprite = unselectedSprite;
        this.text.color = unselectedTextColor;
        // Passing false keeps the row's local layout values instead of preserving its world
        // position under the new parent.
        transform.SetParent(bubble.choicesTransform, false);

        StartCoroutine(ShowDelayed(showDelay));
    }

    private IEnumerator ShowDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        anim.SetBool("Show", true);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        background.sprite = selectedSprite;
        text.color = selectedTextColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        background.sprite = unselectedSprite;
        text.color = unselectedTextColor;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Uses the bubble set by Init, so the row must be initialised before it can be clicked.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        bubble.SelectChoice(index);
    }
}
