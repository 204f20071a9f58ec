/*
 * A UI button for one job and its level. SetJob must be called before Select, which hands that job
 * back to the SelectJob that supplied it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class JobChoice : MonoBehaviour {
	public TextMeshProUGUI jobName;
	public TextMeshProUGUI level;
	public Animator anim;
	private JobLevel jobLevel;
	private SelectJob selectJob;

	public JobLevel JobLevel {
		get {
			return jobLevel;
		}
	}

	public void SetJob(JobLevel jobLevel, SelectJob selectJob) {
		this.jobLevel = jobLevel;
		this.selectJob = selectJob;
		jobName.text = LanguageManager.Instance.GetJobName(jobLevel.job);
		level.text = "Lvl " + jobLevel.level;
	}

	public void Select() {
		selectJob.OnSelectJob(jobLevel);
		AudioManager.Instance.Click();
	}
}
