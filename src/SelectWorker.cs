/*
 * Shows a scrolling list of NPCs to pick from for a workstation or bed assignment, and reports the
 * NPC that is chosen. Refresh recycles the previous rows through a static pool shared by every
 * instance. It then creates one row per NPC and disables the rows that don't qualify for the
 * assignment type. Show and Hide set the open flag, play the menu animation and then play each
 * row's own animation one after another. Choosing a row raises Select and cancelling raises
 * CancelSelect, and both then call Hide.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectWorker : MonoBehaviour
{
    public ScrollRect scrollRect;
    public WorkerChoice workerChoicePrefab;
    public RectTransform content;
    public float showDelay;
    public float showStartDelay;
    public float hideDelay;

    Animator anim;
    /// <summary>
    /// Handle of the pending animator-off timer, so that a later AnimTimer call can cancel it.
    /// </summary>
    IEnumerator animTimer;

    List<WorkerChoice> workerChoices = new List<WorkerChoice>();
    /// <summary>
    /// Static and shared by all instances. Objects destroyed by Unity stay queued as null-equal
    /// entries until the getter discards them.
    /// </summary>
    static readonly Queue<WorkerChoice> workerChoicesPool = new Queue<WorkerChoice>();

    /// <summary>
    /// True from Show until Hide; in this class only those two methods change it.
    /// </summary>
    public bool open;

    const string l_MenuIntro = "MenuIntro";
    const string l_MenuOut = "MenuOut";

    public delegate void SelectWorkerDelegate(EntityManager.NPCData npcData);
    public event SelectWorkerDelegate Select;
    public event GameManager.EmptyDelegate CancelSelect;

    void Start()
    {
        anim = GetComponent<Animator>();
        // Lets the menu animator run for 0.01 s and then turns it off until Show or Hide needs it.
        AnimTimer(.01f);
    }

    public void OnSelectWorker(EntityManager.NPCData npcData)
    {
        if (Select != null)
        {
            Select(npcData);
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
    public void Refresh(List<EntityManager.NPCData> npcs, int wpCost, AssignSpot.AssignType type)
    {
        // Rows from the previous Refresh are deactivated and queued before new ones are drawn.
        foreach (WorkerChoice workerChoice in workerChoices)
        {
            WorkerChoicePool = workerChoice;
        }

        workerChoices.Clear();

        for (int i = 0; i < npcs.Count; i++)
        {
            // Every NPC gets a row; the assignment type only decides whether that row can be
            // clicked.
            WorkerChoice workerChoice = WorkerChoicePool;

            switch (type)
            {
                case AssignSpot.AssignType.Workstation:
                    // A workstation row is clickable when the NPC has at least wpCost WP. With
                    // CurrentWP 3 and wpCost 5 the row is still listed but disabled.
                    if (npcs[i].CurrentWP >= wpCost)
                    {
                        workerChoice.Interactable = true;
                    }
                    else
                    {
                        workerChoice.Interactable = false;
                    }
                    break;
                case AssignSpot.AssignType.Bed:
                    // A bed row is clickable only for an NPC whose bedPosition id is 0.
                    if (npcs[i].bedPosition.id == 0)
                    {
                        workerChoice.Interactable = true;
                    }
                    else
                    {
                        workerChoice.Interactable = false;
                    }
                    break;
            }

            workerChoice.SetWorker(npcs[i], this);
            workerChoices.Add(workerChoice);
        }

        // Scrolls back to the top, where 1 is the upper end of a ScrollRect's vertical range.
        scrollRect.verticalNormalizedPosition = 1;
    }

    public void Show()
    {
        open = true;
        AnimTimer(.3f);
        anim.Play(l_MenuIntro);
        StopAllCoroutines();
        StartCoroutine(DoShow());
    }
    public void Hide()
    {
        open = false;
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
        // Rows start their intro showDelay apart. With 5 rows and showDelay 0.04 the loop lasts
        // 0.2 s, then 0.3 s more passes before all row animators are disabled.
        for (int i = 0; i < workerChoices.Count; i++)
        {
            workerChoices[i].anim.enabled = true;
            workerChoices[i].anim.Play(l_MenuIntro);
            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        for (int i = 0; i < workerChoices.Count; i++)
        {
            workerChoices[i].anim.enabled = false;
        }
    }
    IEnumerator DoHide()
    {
        WaitForSeconds delay = new WaitForSeconds(hideDelay);
        for (int i = 0; i < workerChoices.Count; i++)
        {
            workerChoices[i].anim.enabled = true;
            workerChoices[i].anim.Play(l_MenuOut);
            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        for (int i = 0; i < workerChoices.Count; i++)
        {
            workerChoices[i].anim.enabled = false;
        }
    }
    /// <summary>
    /// Turns the menu animator on and queues a coroutine that turns it off after time seconds,
    /// stopping any earlier one.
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
    public WorkerChoice WorkerChoicePool
    {
        set
        {
            value.gameObject.SetActive(false);
            workerChoicesPool.Enqueue(value);
        }
        get
        {
            // Discards queued rows that Unity has destroyed, because they compare equal to null.
            while (workerChoicesPool.Count > 0 && workerChoicesPool.Peek() == null)
            {
                workerChoicesPool.Dequeue();
            }

            if (workerChoicesPool.Count == 0)
            {
                // No reusable row is left, so a new one is instantiated under content, keeping its
                // local layout values.
                WorkerChoice workerChoice = Instantiate(workerChoicePrefab);
                workerChoice.transform.SetParent(content, false);
                workerChoice.gameObject.SetActive(true);
                return workerChoice;
            }

            WorkerChoice choice = workerChoicesPool.Dequeue();
            choice.gameObject.SetActive(true);
            return choice;
        }
    }
}
