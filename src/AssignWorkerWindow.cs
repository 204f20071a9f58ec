/*
 * Shows a popup that follows an AssignSpot on screen. It either shows the worker or bed occupant
 * assigned there, or shows a button to pick one. Open stores the spot, links the spot back to this
 * window and registers the window with GameManager. It then starts a coroutine that moves the
 * window to the spot's screen position every frame. Picking goes through the shared SelectWorker
 * menu: SelectWorker subscribes to its Select and CancelSelect events, and both handlers
 * unsubscribe again. Close clears the spot's back-reference before dropping the spot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AssignWorkerWindow : Window
{
    public Button assignButton;
    public RectTransform workerContainer;

    public LanguageTextPro buttonText;

    public TextMeshProUGUI workerName;
    public TextMeshProUGUI workerLvl;
    public TextMeshProUGUI workerJob;

    /// <summary>
    /// Sizes given to this window's RectTransform by UpdateWindow: the first when a worker is
    /// shown, the second when only the assign button is.
    /// </summary>
    public Vector2 withWorkerSize;
    public Vector2 withoutWorkerSize;

    public Canvas refCanvas;

    AssignSpot spot;
    EntityManager.NPCData currentNPCData;

    /// <summary>
    /// Language codes handed to buttonText, not shown directly: Workstation spots use the first,
    /// Bed spots the second.
    /// </summary>
    const string l_assignWorker = "Assign Worker";
    const string l_assign = "Assign";

    AssignSpot.AssignType type;

    public void Open(AssignSpot spot, Vector2 offset, AssignSpot.AssignType type)
    {
        this.type = type; 

        switch (type)
        {
            case AssignSpot.AssignType.Workstation:
                buttonText.langCode = l_assignWorker;
                break;
            case AssignSpot.AssignType.Bed:
                buttonText.langCode = l_assign;
                break;
        }

        buttonText.SetText();

        // Stops the follow coroutine from an earlier Open, so only one DoUpdate moves the window
        // when it is reopened for another spot.
        StopAllCoroutines();

        this.spot = spot;
        spot.assignWorkerWindow = this;

        // Takes the spot's current occupant, so UpdateWindow shows an existing assignment straight
        // away.
        currentNPCData = spot.npcData;

        GameManager.Instance.RegisterOpenWindow(this, spot.transform.position);

        UpdateWindow();

        Open(false);

        StartCoroutine(DoUpdate(spot.transform, offset));
    }

    public void SelectWorker()
    {
        // If the selector is already open, nothing happens, so the same handlers are never added
        // to its events twice.
        if (!MenuManager.Instance.selectWorker.open)
        {
            SelectWorker selectWorker = MenuManager.Instance.selectWorker;
            selectWorker.Select += SelectEvent;
            selectWorker.CancelSelect += CancelEvent;
            switch (type)
            {
                case AssignSpot.AssignType.Workstation:
                    // Workstation candidates are the city's NPCs filtered by the spot's
                    // allowedJob, together with spot.wp. Bed candidates are every NPC in the city,
                    // with 0 in that position.
                    selectWorker.Refresh(
                       spot.WorldItem.chunk.City.GetNPCByJob(spot.allowedJob), 
                       spot.wp, 
                       type);
                    break;
                case AssignSpot.AssignType.Bed:
                    selectWorker.Refresh(spot.WorldItem.chunk.City.npcDatas, 0, type);
                    break;
            }

            selectWorker.Show();
        }
    }

    public void RemoveWorker()
    {
        // Clears the local copy first, so UpdateWindow switches to the empty layout with the
        // assign button.
        currentNPCData = null;
        spot.RemoveAssign();
        UpdateWindow();
    }

    void SelectEvent(EntityManager.NPCData npcData)
    {
        SelectWorker selectWorker = MenuManager.Instance.selectWorker;
        selectWorker.Select -= SelectEvent;
        selectWorker.CancelSelect -= CancelEvent;
        currentNPCData = npcData;
        // No UpdateWindow call is needed here because the window closes right after the spot is
        // assigned.
        spot.Assign(npcData);
        Close();
    }

    void CancelEvent()
    {
        SelectWorker selectWorker = MenuManager.Instance.selectWorker;
        selectWorker.Select -= SelectEvent;
        selectWorker.CancelSelect -= CancelEvent;
    }

    void UpdateWindow()
    {
        if (currentNPCData != null)
        {
            (transform as RectTransform).sizeDelta = withWorkerSize;
            workerName.text = currentNPCData.name;
            workerJob.text = LanguageManager.Instance.GetString("job." + System.Enum.GetName(typeof(Job), currentNPCData.CurrentJob.job));
            workerLvl.text = "Lvl " + currentNPCData.CurrentJob.level;
            workerContainer.gameObject.SetActive(true);
            assignButton.gameObject.SetActive(false);
        }
        else
        {
            (transform as RectTransform).sizeDelta = withoutWorkerSize;
            workerContainer.gameObject.SetActive(false);
            assignButton.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Loops with no exit; the next Open ends it through StopAllCoroutines. The offset is added in
    /// world space before projection.
    /// </summary>
    IEnumerator DoUpdate(Transform toFollow, Vector3 offset)
    {
        while (true)
        {
            SetPosition(toFollow.position + offset);
            yield return null;
        }
    }

    /// <summary>
    /// Scales the viewport position (0 to 1 on each axis) by the canvas size to get an anchored
    /// position. For example, viewport (0.5, 0.25) on a 1920x1080 canvas gives (960, 270). The
    /// viewport depth in z is dropped when it is assigned to the Vector2 anchoredPosition.
    /// </summary>
    void SetPosition(Vector3 position)
    {
        var pos = Utils.CamMain.WorldToViewportPoint(position);

        pos.x *= (refCanvas.transform as RectTransform).sizeDelta.x;
        pos.y *= (refCanvas.transform as RectTransform).sizeDelta.y;

        (transform as RectTransform).anchoredPosition = pos;
    }

    public override void Close()
    {
        // Unlinks the spot before dropping the reference, so the spot no longer points at a closed
        // window.
        spot.assignWorkerWindow = null;
        spot = null;
        GameManager.Instance.UnregisterOpenWindow(this);
        Close(false);
    }
}
