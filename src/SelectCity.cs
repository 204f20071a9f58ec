/*
 * Presents the cities of the player's nation as a pickable, animated list. Refresh returns all
 * current CityChoice entries to a pool and draws one entry per city from it. A pick raises Select,
 * Cancel raises CancelSelect, and both then hide the panel. Show and Hide stagger each entry's
 * anim the same way, while AnimTimer briefly enables the panel's own Animator.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class SelectCity : MonoBehaviour
{
    public ScrollRect scrollRect;

    public CityChoice cityChoicePrefab;

    public RectTransform citiesList;

    public float showDelay;
    public float showStartDelay;
    public float hideDelay;

    Animator anim;
    IEnumerator animTimer;

    const string l_MenuIntro = "MenuIntro";
    const string l_MenuOut = "MenuOut";

    void Start()
    {
        anim = GetComponent<Animator>();
        AnimTimer(.01f);
    }

    public delegate void SelectCityDelegate(City city);
    public event SelectCityDelegate Select;
    public event GameManager.EmptyDelegate CancelSelect;

    /// <summary>
    /// Raises Select only if there is a subscriber, then hides the panel either way.
    /// </summary>
    public void OnSelectCity(City city)
    {
        if (Select != null)
            Select(city);

        Hide();
    }
    public void Cancel()
    {
        if (CancelSelect != null)
            CancelSelect();

        Hide();
    }
    public void Refresh()
    {
        // Assigning to the CityChoicePool property returns an entry to the pool: it is deactivated
        // and queued for reuse.
        for (int i = 0; i < cityChoices.Count; i++)
            CityChoicePool = cityChoices[i];

        cityChoices.Clear();

        string nationName = GameManager.Instance.player.nationName;

        // With no nation name, the list stays empty.
        if (!string.IsNullOrEmpty(nationName))
        {
            City[] cities = CityManager.Instance.GetCitiesByNation(nationName);

            for (int i = 0; i < cities.Length; i++)
            {
                CityChoice cityChoice = CityChoicePool;
                cityChoice.SetCity(cities[i], this);
                cityChoices.Add(cityChoice);
            }
        }

        // Resets the scroll position to the top after the list is rebuilt.
        scrollRect.verticalNormalizedPosition = 1;
    }

    List<CityChoice> cityChoices = new List<CityChoice>();

    public void Show()
    {
        anim.Play(l_MenuIntro);
        StopAllCoroutines();
        StartCoroutine(DoShow());
        AnimTimer(.3f);
    }

    public void Hide()
    {
        anim.Play(l_MenuOut);
        StopAllCoroutines();
        StartCoroutine(DoHide());
        AnimTimer(.3f);
    }

    IEnumerator DoShow()
    {
        yield return new WaitForSeconds(showStartDelay);

        scrollRect.verticalNormalizedPosition = 1;

        WaitForSeconds delay = new WaitForSeconds(showDelay);

        for (int i = 0; i < cityChoices.Count; i++)
        {
            cityChoices[i].anim.enabled = true;
            cityChoices[i].anim.Play(l_MenuIntro);

            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        // Entry Animators are disabled again once the staggered clips have had 0.3 s to finish.
        for (int i = 0; i < cityChoices.Count; i++)
            cityChoices[i].anim.enabled = false;
    }
    IEnumerator DoHide()
    {
        WaitForSeconds delay = new WaitForSeconds(hideDelay);

        for (int i = 0; i < cityChoices.Count; i++)
        {
            cityChoices[i].anim.enabled = true;
            cityChoices[i].anim.Play(l_MenuOut);

            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        for (int i = 0; i < cityChoices.Count; i++)
            cityChoices[i].anim.enabled = false;
    }
    void AnimTimer(float time)
    {
        anim.enabled = true;

        if (animTimer != null)
            StopCoroutine(animTimer);

        animTimer = DoAnimTimer(time);
        StartCoroutine(animTimer);
    }

    IEnumerator DoAnimTimer(float time)
    {
        yield return new WaitForSeconds(time);

        anim.enabled = false;
    }

    /// <summary>
    /// Static, so one pool is shared by every SelectCity instance. Pooled entries that have been
    /// destroyed compare equal to null in Unity and are discarded when read.
    /// </summary>
    static readonly Queue<CityChoice> cityChoicePool = new Queue<CityChoice>();

    public CityChoice CityChoicePool
    {
        get
        {
            // Skips destroyed entries at the front of the queue before deciding whether to reuse
            // one or instantiate a new one.
            while (cityChoicePool.Count > 0 && cityChoicePool.Peek() == null)
                cityChoicePool.Dequeue();

            if (cityChoicePool.Count == 0)
            {
                // New entries are parented under citiesList without keeping their world position;
                // reused entries keep whatever parent they already have.
                CityChoice cityChoice = Instantiate(cityChoicePrefab);
                cityChoice.transform.SetParent(citiesList, false);
                cityChoice.gameObject.SetActive(true);
                return cityChoice;
            }

            CityChoice choice = cityChoicePool.Dequeue();
            choice.gameObject.SetActive(true);
            return choice;
        }
        set
        {
            value.gameObject.SetActive(false);
            cityChoicePool.Enqueue(value);
        }
    }
}
