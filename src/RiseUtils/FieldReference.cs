/*
 * A reference-text box that starts hidden and can be shown only when reference display is on, the
 * current and reference languages differ, and its text is not empty.
 */
using RiseUtils;
using TMPro;
using UnityEngine;

namespace RiseUtils {
	public class FieldReference : MonoBehaviour {
		public TMP_InputField field;

		public void SetActive(bool value) {
			if(RiseUtilsManager.Instance.ShowReference && RiseUtilsManager.Instance.CurrentLanguage != RiseUtilsManager.Instance.ReferenceLanguage && !string.IsNullOrEmpty(field.text)) {
				gameObject.SetActive(value);
			}
			else {
				gameObject.SetActive(false);
			}
		}

		public void SetText(string text) {
			field.text = text;
		}

		void Start() {
			gameObject.SetActive(false);
		}
	}
}
