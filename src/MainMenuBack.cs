/*
 * Back button for the main menu that returns to the screen stored by the last ShowBack. ShowBack
 * plays the intro only when the button is hidden. Only returning to the main menu hides the button
 * again.
 */
using UnityEngine;

public class MainMenuBack : MonoBehaviour {
	private Menu backTo;
	private Animator anim;
	private bool visible;

	void Start() {
		anim = GetComponent<Animator>();
	}

	public void Back() {
		// Every case except MainMenu leaves the button visible.
		switch (backTo) {
			case Menu.MainMenu:
				MainMenuManager.Instance.ShowMainMenu();
				Hide();
				break;
			case Menu.SinglePlayerSaves:
				MainMenuManager.Instance.ShowSinglePlayerSaves();
				break;
			case Menu.CharCreation:
				MainMenuManager.Instance.ShowCharCreation();
				break;
			case Menu.Options:
				MainMenuManager.Instance.ShowOptions();
				break;
			default:
				break;
		}
	}

	public void ShowBack(Menu backTo) {
		this.backTo = backTo;
		if (!visible) {
			anim.Play("MenuIntro");
			visible = true;
		}
	}

	public void Hide() {
		anim.Play("MenuOut");
		visible = false;
	}
}
