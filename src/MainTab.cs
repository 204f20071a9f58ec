/*
 * Switches a tab between its active and inactive icon and sets the Animator's "selected" flag to
 * match.
 */
using UnityEngine;
using UnityEngine.UI;

public class MainTab : MonoBehaviour {
	public Sprite activeIcon;
	public Sprite inactiveIcon;
	public Image icon;
	public Animator anim;

	public void SetActive() {
		icon.sprite = activeIcon;
		anim.SetBool("selected", true);
	}

	public void SetInactive() {
		icon.sprite = inactiveIcon;
		anim.SetBool("selected", false);
	}
}
