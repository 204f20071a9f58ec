/*
 * One entry in a worker selection list. SetWorker stores an NPC and its SelectWorker owner and
 * fills in the name, translated job and level. Select hands the stored NPC back to the owner and
 * plays a click.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WorkerChoice : MonoBehaviour
{
    public TextMeshProUGUI workerName;
    public TextMeshProUGUI jobName;
    public TextMeshProUGUI level;
    public Button button;
    public Animator anim;
    
    private EntityManager.NPCData npcData;
    private SelectWorker selectWorker;

    public EntityManager.NPCData NpcData
    {
        get
        {
            return npcData;
        }
    }
    
    public bool Interactable
    {
        get
        {
            return button.interactable;
        }
        set
        {
            button.interactable = value;
        }
    }

    /// <summary>
    /// Must run before Select, which uses both stored references.
    /// </summary>
    public void SetWorker(EntityManager.NPCData npcData, SelectWorker selectWorker)
    {
        this.npcData = npcData;
        this.selectWorker = selectWorker;
        workerName.text = npcData.name;
        // The language key is "job." plus the enum member name, so a member named X gives "job.X".
        jobName.text = LanguageManager.Instance.GetString("job." + System.Enum.GetName(typeof(Job), npcData.CurrentJob.job));
        level.text = "Lvl " + npcData.CurrentJob.level;
    }

    public void Select()
    {
        selectWorker.OnSelectWorker(npcData);
        AudioManager.Instance.Click();
    }
}
