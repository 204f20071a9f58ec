/*
 * One rebindable control row that shows the action name and its bound key through cInput.
 * ChangeKey starts a rebind and ignores further calls until UpdateKey shows the new key and allows
 * changes again.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class KeyEntry : MonoBehaviour {
	public string keyCode;
	public TextMeshProUGUI keyName;
	public TextMeshProUGUI key;
	[HideInInspector]
	public Controls controls;
	private bool allowChange = true;

	IEnumerator Start() {
		yield return null;
		keyName.text = controls.FilterKeyName(keyCode);
		key.text = controls.FilterKey(cInput.GetText(keyCode));
	}

	public void ChangeKey() {
		if (allowChange) {
			allowChange = false;
			cInput.ChangeKey(keyCode);
			key.text = controls.FilterKey(cInput.GetText(keyCode));
		}
	}

	public void UpdateKey() {
		key.text = controls.FilterKey(cInput.GetText(keyCode));
		allowChange = true;
	}
}
