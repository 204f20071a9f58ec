/*
 * Sets a UI bar's width to a fraction of the width it had at Init. The bar is driven either by the
 * player's attribute event chosen by attribute, or, for float bars, by direct sets that reset and
 * then fade the alpha of every Image under the parent. Init runs lazily, from Start or from the
 * first Percentage set, whichever comes first. An optional BarMaskDelayed trails the bar and is
 * told after each event-driven change.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class BarMask : MonoBehaviour
{
    public CharAttribute attribute;
    public Image endImage;
    public BarMaskDelayed barDelay;
    public bool beginEmpty;
    public float Percentage { get => percentage; set
        {
            if (!inited) Init();
            // endImage is toggled only when the value crosses between an end value (0 or 1) and a
            // partial one. Example: 0.5 to 1 hides it, and 1 to 0.4 shows it.
            if ((percentage != 1 && percentage != 0) && (value == 1 || value == 0)) endImage.enabled = false;
            if ((percentage == 1 || percentage == 0) && (value != 1 && value != 0)) endImage.enabled = true;
            percentage = value;
            (transform as RectTransform).sizeDelta = new Vector2(width * percentage, (transform as RectTransform).sizeDelta.y);
            if (isFloatBar)
            {
                // Cancels any running fade so only one Fade coroutine changes the alpha.
                StopAllCoroutines();
                for (int i = 0; i < images.Length; i++)
                {
                    var c = images[i].color;
                    c.a = 1;
                    images[i].color = c;
                }
                StartCoroutine(Fade());
            }
        }
    }
    private float percentage = 1;
    private float width;

    public bool isFloatBar;
    public float fadeDelay;
    Image[] images;

    private void Start()
    {
        if(!inited)
            Init();
    }

    private bool inited;
    void Init()
    {
        // Width must be read before beginEmpty zeroes sizeDelta, or the full width would be lost.
        width = (transform as RectTransform).sizeDelta.x;
        if (beginEmpty)
        {
            percentage = 0;
            Vector2 d = (transform as RectTransform).sizeDelta;
            d.x = 0;
            (transform as RectTransform).sizeDelta = d;
        }
        if (barDelay)
            barDelay.Init(transform as RectTransform);
        endImage.enabled = false;
        // Event bars subscribe to the player attribute matching attribute. Float bars subscribe to
        // nothing and instead collect their images once.
        if (!isFloatBar)
            switch (attribute)
            {
                case CharAttribute.HP:
                    GameManager.Instance.player.Entity.EntityInfo.HpChanged += OnChange;
                    break;
                case CharAttribute.HealedHP:
                    GameManager.Instance.player.Entity.EntityInfo.Healed += OnChange;
                    break;
                case CharAttribute.Stamina:
                    GameManager.Instance.player.Entity.EntityInfo.StaminaChanged += OnChange;
                    break;
                case CharAttribute.Food:
                    GameManager.Instance.player.Entity.EntityInfo.HungerChanged += OnChange;
                    break;
                case CharAttribute.Water:
                    GameManager.Instance.player.Entity.EntityInfo.ThirstChanged += OnChange;
                    break;
            }
        else if (images == null)
            GetImages();
        inited = true;
    }

    void GetImages()
    {
        // Collects the active Images under the parent, including the parent's own and this bar's.
        images = transform.parent.GetComponentsInChildren<Image>();
    }

    IEnumerator Fade()
    {
        // An empty bar starts fading after a fifth of the delay. Example: fadeDelay 5 gives 1
        // second.
        if (percentage <= 0)
            yield return new WaitForSeconds(fadeDelay * 0.2f);
        else
            yield return new WaitForSeconds(fadeDelay);
        // images[0] sets the shared alpha, which drops by deltaTime each frame, so a full fade
        // takes about one second.
        while (images[0].color.a > 0)
        {
            var a = images[0].color.a;
            a = Mathf.Clamp01(a - Time.deltaTime);
            for (int i = 0; i < images.Length; i++)
            {
                var c = images[i].color;
                c.a = a;
                images[i].color = c;
            }
            yield return null;
        }
    }

    public void RefreshDelay()
    {
        // Writes the field directly, bypassing the setter, so no endImage toggle or fade happens.
        // It only acts once Init has run.
        if (barDelay && inited)
        {
            percentage = 1;
            (transform as RectTransform).sizeDelta = new Vector2(width * percentage, (transform as RectTransform).sizeDelta.y);
            barDelay.BarRefresh();
        }
    }

    public void OnChange(object sender, AttributeEventArgs args)
    {
        // The setter runs first, so the delayed bar compares against the new width.
        Percentage = args.Percentage;
        if (barDelay)
            barDelay.BarChanged();
    }
}
