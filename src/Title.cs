/*
 * Swaps the title text with animation: the out animation plays if the title is showing, then after
 * titleOutDelay the text changes and the intro plays.
 */
using TMPro;
using UnityEngine;

public class Title : MonoBehaviour
{
    public TextMeshProUGUI text;
    public float titleOutDelay;

    private Animator anim;
    private bool visible;

    void Start()
    {
        anim = GetComponent<Animator>();
    }

    public void SetTitle(string text)
    {
        // Stopping first cancels a pending change, so after rapid calls only the latest text
        // appears.
        StopAllCoroutines();
        StartCoroutine(DoSetTitle(text));
    }

    System.Collections.IEnumerator DoSetTitle(string text)
    {
        if(visible)
        {
            Out();
        }
        yield return new WaitForSeconds(titleOutDelay);
        this.text.text = text;

        Intro();
    }

    public void Intro()
    {
        anim.Play("TitleIntro");
        visible = true;
    }
    public void Out()
    {
        anim.Play("TitleOut");
        visible = false;
    }
}
