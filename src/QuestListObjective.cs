/*
 * Shows one quest objective: counting types add "(current/required)", such as "(2/5)"; Event and
 * Boolean types show only the name; the check icon shows completion.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestListObjective : MonoBehaviour {

	public TextMeshProUGUI text;
	public Image checkIcon;

	public void SetObjective(RiseQuest.ObjectiveStatus objective){
		// Types with no case here leave the text unchanged, while the check icon is still updated.
		switch(objective.Objective.type){
			case RiseQuest.ObjectiveType.Deliver:
			case RiseQuest.ObjectiveType.Kill:
			case RiseQuest.ObjectiveType.Int:
			case RiseQuest.ObjectiveType.Collect:
				text.text = objective.Objective.Name+" ("+objective.currentQuantity+"/"+objective.Objective.quantity+")";
			break;
			case RiseQuest.ObjectiveType.Event: case RiseQuest.ObjectiveType.Boolean:
				text.text = objective.Objective.Name;
			break;
		}
		checkIcon.enabled = objective.completed;
	}
}
