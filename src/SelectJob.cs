/*
 * Shows a scrolling list of job options for one NPC and reports which one is picked. Refresh sends
 * the previous option widgets back to a pool that every instance shares, then draws one widget per
 * allowed job. Show and Hide play the menu animation and then play each option's own intro or exit
 * animation, one after another. Picking an option raises Select and cancelling raises
 * CancelSelect, and both then hide the menu. The staggered animations run over whatever list the
 * last Refresh built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectJob : MonoBehaviour
{
    public ScrollRect scrollRect;
    public JobChoice jobChoicePrefab;
    public RectTransform content;
    public float showDelay;
    public float showStartDelay;
    public float hideDelay;

    Animator anim;
    /// <summary>
    /// Handle of the pending timer coroutine, kept so that a new AnimTimer call can stop the old
    /// timer before it disables the animator.
    /// </summary>
    IEnumerator animTimer;

    const string l_MenuIntro = "MenuIntro";
    const string l_MenuOut = "MenuOut";

    List<JobChoice> jobChoices = new List<JobChoice>();
    /// <summary>
    /// Static, so all SelectJob instances share the pooled widgets and the pool outlives a scene
    /// load. Entries whose objects Unity has since destroyed compare equal to null, and the getter
    /// skips them.
    /// </summary>
    static readonly Queue<JobChoice> jobChoicesPool = new Queue<JobChoice>();

    public delegate void SelectJobDelegate(JobLevel jobLevel);
    public event SelectJobDelegate Select;
    public event GameManager.EmptyDelegate CancelSelect;

    void Start()
    {
        anim = GetComponent<Animator>();
        // Enables the menu animator and switches it off again after 0.01 s, so it stays idle until
        // Show or Hide enables it.
        AnimTimer(.01f);
    }

    public void OnSelectJob(JobLevel jobLevel)
    {
        if (Select != null)
        {
            Select(jobLevel);
        }

        Hide();
    }
    public void Cancel()
    {
        if (CancelSelect != null)
        {
            CancelSelect();
        }

        Hide();
    }
    public void Refresh(EntityManager.NPCData npcData)
    {
        // Every current option goes back to the pool deactivated before the list is rebuilt, so
        // widgets are reused rather than piling up.
        foreach (JobChoice jobChoice in jobChoices)
        {
            JobChoicePool = jobChoice;
        }

        jobChoices.Clear();

        for (int i = 0; i < npcData.jobs.Count; i++)
        {
            // Farmer jobs appear only once the player has the Agriculture technology; every other
            // job is always listed.
            if (npcData.jobs[i].job != Job.Farmer || GameManager.Instance.player.HasTechnology(TechnologyDatabase.Instance.Get("Agriculture")))
            {
                JobChoice jobChoice = JobChoicePool;
                jobChoice.SetJob(npcData.jobs[i], this);
                jobChoices.Add(jobChoice);
            }
        }

        // In a ScrollRect, 1 is the top of the vertical range, so the rebuilt list opens at its
        // first entry.
        scrollRect.verticalNormalizedPosition = 1;
    }

    public void Show()
    {
        AnimTimer(.3f);
        anim.Play(l_MenuIntro);
        StopAllCoroutines();
        StartCoroutine(DoShow());
    }
    public void Hide()
    {
        AnimTimer(.3f);
        anim.Play(l_MenuOut);
        StopAllCoroutines();
        StartCoroutine(DoHide());
    }
    IEnumerator DoShow()
    {
        yield return new WaitForSeconds(showStartDelay);

        scrollRect.verticalNormalizedPosition = 1;

        WaitForSeconds delay = new WaitForSeconds(showDelay);
        // Each option starts its intro showDelay after the previous one. With 4 options and
        // showDelay 0.05 the loop takes 0.2 s, then a further 0.3 s passes before every option
        // animator is switched off.
        for (int i = 0; i < jobChoices.Count; i++)
        {
            jobChoices[i].anim.enabled = true;
            jobChoices[i].anim.Play(l_MenuIntro);
            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        for (int i = 0; i < jobChoices.Count; i++)
        {
            jobChoices[i].anim.enabled = false;
        }
    }
    IEnumerator DoHide()
    {
        WaitForSeconds delay = new WaitForSeconds(hideDelay);
        for (int i = 0; i < jobChoices.Count; i++)
        {
            jobChoices[i].anim.enabled = true;
            jobChoices[i].anim.Play(l_MenuOut);
            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        for (int i = 0; i < jobChoices.Count; i++)
        {
            jobChoices[i].anim.enabled = false;
        }
    }
    /// <summary>
    /// Enables the menu animator and schedules it to be disabled after time seconds, replacing any
    /// timer still pending.
    /// </summary>
    void AnimTimer(float time)
    {
        anim.enabled = true;

        if (animTimer != null)
        {
            StopCoroutine(animTimer);
        }

        animTimer = DoAnimTimer(time);
        StartCoroutine(animTimer);
    }
    IEnumerator DoAnimTimer(float time)
    {
        yield return new WaitForSeconds(time);

        anim.enabled = false;
    }
    public JobChoice JobChoicePool
    {
        set
        {
            value.gameObject.SetActive(false);
            jobChoicesPool.Enqueue(value);
        }
        get
        {
            while (jobChoicesPool.Count > 0 && jobChoicesPool.Peek() == null)
            {
                jobChoicesPool.Dequeue();
            }

            if (jobChoicesPool.Count == 0)
            {
                // The pool is empty, so a new widget is created under content; passing false keeps
                // its local layout values instead of its world position.
                JobChoice jobChoice = Instantiate(jobChoicePrefab);
                jobChoice.transform.SetParent(content, false);
                jobChoice.gameObject.SetActive(true);
                return jobChoice;
            }

            JobChoice choice = jobChoicesPool.Dequeue();
            choice.gameObject.SetActive(true);
            return choice;
        }
    }
}
