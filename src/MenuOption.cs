/*
 * Plays "MenuIntro" or "MenuOut" on each listed animator in list order, waiting the delay after
 * each one. The intro can start by itself after startDelay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuOption : MonoBehaviour {
	public List<Animator> menus;
	public float delayIn;
	public float delayOut;
	public bool introOnStart;
	public float startDelay;

	IEnumerator Start() {
		if (introOnStart) {
			yield return new WaitForSeconds(startDelay);
			Intro();
		}
	}

	public void Intro() {
		// Cancels a sequence still running so that intro and out never interleave.
		StopAllCoroutines();
		StartCoroutine(DoIntro());
	}

	public void Out() {
		StopAllCoroutines();
		StartCoroutine(DoOut());
	}

	IEnumerator DoIntro() {
		for (int i = 0; i < menus.Count; i++) {
			menus[i].Play("MenuIntro");
			yield return new WaitForSeconds(delayIn);
		}
	}

	IEnumerator DoOut() {
		for (int i = 0; i < menus.Count; i++) {
			menus[i].Play("MenuOut");
			yield return new WaitForSeconds(delayOut);
		}
	}
}
