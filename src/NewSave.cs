/*
 * A menu entry that plays click and hover sounds through AudioManager and opens the main menu's
 * character creation.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NewSave : MonoBehaviour, IPointerEnterHandler {

	public void ClickPlay(){
		AudioManager.Instance.Click();
	}

	public void OnPointerEnter (PointerEventData eventData){
		MouseOver();
	}

	public void MouseOver(){
		AudioManager.Instance.MouseOver();
	}

	public void ShowCharCreation(){
		MainMenuManager.Instance.ShowCharCreation();
	}
}
