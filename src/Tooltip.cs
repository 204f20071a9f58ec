/*
 * A single tooltip panel driven by what the mouse rests on. Each LateUpdate raycasts the UI under
 * the pointer. Once the mouse has stayed within mouseStoppedThreshold for timeToCheckStopped
 * seconds over an object with a TooltipCaller, that caller calls back SetTooltip, which fills the
 * text, places the panel and fades it in. When the pointer is over no caller, a showing tooltip
 * fades out. Awake keeps the first instance as the static Instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;

public class Tooltip : MonoBehaviour
{
    public TextMeshProUGUI text;
    public RectTransform background;
    public LayoutGroup layoutGroup;
    [UnityEngine.Tooltip("Maximum distance from last mouse posiion registered to determine if it is stopped.")]
    public float mouseStoppedThreshold = 20f;
    [UnityEngine.Tooltip("How much time the mouse should keep inside the threshold to be declared stopped.")]
    public float timeToCheckStopped = 0.3f;

    private Animator anim;
    private PointerEventData pe;
    private List<RaycastResult> hits;
    private Vector3 mousePosition;
    private float timer;
    private bool showing;
    private RectTransform rectTransform;
    private TooltipCaller settedCaller;
    private Vector2 pos;

    void Start()
    {
        anim = GetComponent<Animator>();
        showing = false;
        // A single pointer event is reused for every frame's raycast.
        pe = new PointerEventData(EventSystem.current);
        hits = new List<RaycastResult>();
        rectTransform = transform as RectTransform;
        // The starting local position is the base that SetTooltip offsets from.
        pos = transform.localPosition;
    }
    private void LateUpdate()
    {
        // The timer restarts only when the mouse moves beyond the threshold. With 20 and 0.3,
        // jitter under 20 pixels keeps counting and the caller fires 0.3 s after the last larger
        // move.
        if(Vector3.Distance(Input.mousePosition, mousePosition) > mouseStoppedThreshold)
        {
            mousePosition = Input.mousePosition;
            timer = Time.time + timeToCheckStopped;
        }
        pe.position = Input.mousePosition;
        // RaycastAll refills hits sorted front to back, so the frontmost object carrying a
        // TooltipCaller is chosen.
        EventSystem.current.RaycastAll(pe, hits);
        TooltipCaller tooltipCaller = null;
        for(int i = 0; i < hits.Count; i++)
        {
            TooltipCaller caller = hits[i].gameObject.GetComponent<TooltipCaller>();
            if(caller)
            {
                tooltipCaller = caller;
                break;
            }
        }
        if(!tooltipCaller)
        {
            // The showing flag makes the fade-out happen once rather than every frame.
            if(showing)
            {
                showing = false;
                settedCaller = null;
                FadeOut();
            }
        }
        else
        {
            if(Time.time > timer && tooltipCaller != settedCaller)
            {
                tooltipCaller.CallTooltip();
            }
        }
    }

    public void FadeIn()
    {
        anim.Play("FadeIn");
    }

    public void FadeOut()
    {
        anim.Play("FadeOut");
    }

    public void SetTooltip(string langCode, string extra)
    {
        text.text = LanguageManager.Instance.GetString(langCode) + " " + extra;
        // Re-anchors the movement check to the pointer position at which the tooltip appeared.
        mousePosition = Input.mousePosition;
        // Within 250 pixels of the right screen edge, the panel moves 360 units left and aligns
        // right. On a 1920-wide screen, a mouse x of 1700 exceeds 1670 and triggers this.
        if(mousePosition.x > Screen.width - 250)
        {
            transform.localPosition = new Vector2(pos.x - 360, pos.y);
            layoutGroup.childAlignment = TextAnchor.UpperRight;
        }
        else
        {
            transform.localPosition = pos;
            layoutGroup.childAlignment = TextAnchor.UpperLeft;
        }
        showing = true;
        FadeIn();
    }

    System.Collections.IEnumerator CheckOffScreen()
    {
        yield return null;
        if (rectTransform &&
            rectTransform.anchoredPosition.x + background.sizeDelta.x > (rectTransform.parent as RectTransform).sizeDelta.x - 10)
        {
            rectTransform.anchoredPosition = new Vector2(
                rectTransform.anchoredPosition.x + (rectTransform.parent as RectTransform).sizeDelta.x - 10 - (rectTransform.anchoredPosition.x + background.sizeDelta.x),
                rectTransform.anchoredPosition.y);
        }
    }

    private static Tooltip instance;

    /// <summary>
    /// Null until a Tooltip has run Awake, and callers use it without a check.
    /// </summary>
    public static Tooltip Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// A later duplicate destroys its own object and leaves instance to the first.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }
}
