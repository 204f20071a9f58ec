/*
 * A modal dialog singleton that wires its confirm and cancel buttons to caller actions, optionally
 * shows a text input, and sets localized button captions. Each public Popup overload first
 * replaces the buttons' listeners and then calls the private Popup. That method plays the open
 * sound, shows the window, fills the title and description and picks captions by ButtonType. Awake
 * stores the instance and hides the object, so Instance can be used before the dialog is first
 * shown.
 */
using System;
using RiseUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace RiseUtils {
	public class Confirmation : MonoBehaviour {

		public TextMeshProUGUI title;
		public TextMeshProUGUI description;
		public TMP_InputField inputField;

		public Button confirm;
		public Button cancel;

		public TextMeshProUGUI confirmText;
		public TextMeshProUGUI cancelText;

		public SFX openSound;

		public enum ButtonType {
			ConfirmCancel,
			YesNo,
			SaveCancel,
			Ok
		}

		/// <summary>
		/// In the Ok variant the confirm button is hidden and cancel becomes the only button, which
		/// just closes the dialog.
		/// </summary>
		public void PopupOk(string title, string desc) {
			confirm.gameObject.SetActive(false);
			cancel.onClick.RemoveAllListeners();
			cancel.onClick.AddListener(() => {
				gameObject.SetActive(false);
			});
			inputField.gameObject.SetActive(false);
			Popup(title, desc, ButtonType.Ok);
		}

		public void Popup(string title, string desc, Action<string> actionYes, Action<string> actionNo, string yesParameter, string noParameter, ButtonType buttonType) {
			confirm.gameObject.SetActive(true);
			confirm.onClick.RemoveAllListeners();
			confirm.onClick.AddListener(() => {
				// The dialog is deactivated before the action runs, so an action that opens
				// another popup on this same instance leaves the new one visible.
				gameObject.SetActive(false);
				actionYes(yesParameter);
			});
			cancel.onClick.RemoveAllListeners();
			cancel.onClick.AddListener(() => {
				gameObject.SetActive(false);
				actionNo(noParameter);
			});
			inputField.gameObject.SetActive(false);
			Popup(title, desc, buttonType);
		}

		public void Popup(string title, string desc, Action actionYes, Action actionNo, ButtonType buttonType) {
			confirm.gameObject.SetActive(true);
			confirm.onClick.RemoveAllListeners();
			confirm.onClick.AddListener(() => {
				gameObject.SetActive(false);
				actionYes();
			});
			cancel.onClick.RemoveAllListeners();
			cancel.onClick.AddListener(() => {
				gameObject.SetActive(false);
				actionNo();
			});
			inputField.gameObject.SetActive(false);
			Popup(title, desc, buttonType);
		}

		/// <summary>
		/// In the input variant the text field is cleared and focused, and its text at confirm time
		/// is passed to the action; cancel only closes.
		/// </summary>
		public void Popup(string title, string desc, Action<string> action, ButtonType buttonType) {
			confirm.gameObject.SetActive(true);
			confirm.onClick.RemoveAllListeners();
			confirm.onClick.AddListener(() => {
				gameObject.SetActive(false);
				action(inputField.text);
			});
			cancel.onClick.RemoveAllListeners();
			cancel.onClick.AddListener(() => {
				gameObject.SetActive(false);
			});
			inputField.text = "";
			inputField.gameObject.SetActive(true);
			inputField.Select();
			Popup(title, desc, buttonType);
		}

		public void Popup(string title, string desc, Action action, ButtonType buttonType) {
			confirm.gameObject.SetActive(true);
			confirm.onClick.RemoveAllListeners();
			confirm.onClick.AddListener(() => {
				gameObject.SetActive(false);
				action();
			});
			cancel.onClick.RemoveAllListeners();
			cancel.onClick.AddListener(() => {
				gameObject.SetActive(false);
			});
			inputField.gameObject.SetActive(false);
			Popup(title, desc, buttonType);
		}

		private void Popup(string title, string desc, ButtonType buttonType) {

			if(openSound) {
				AudioManager.Instance.SpawnAndPlay(openSound, null, false);
			}

			gameObject.SetActive(true);
			if(this.title) {
				this.title.text = title;
			}

			// A null or empty description hides the description element instead of showing a blank
			// one.
			if(!string.IsNullOrEmpty(desc)) {
				description.gameObject.SetActive(true);
				description.text = desc;
			}
			else {
				description.gameObject.SetActive(false);
			}

			switch(buttonType) {
				case ButtonType.ConfirmCancel:
					confirmText.text = LanguageManager.Instance.GetString("ui.Confirm");
					cancelText.text = LanguageManager.Instance.GetString("ui.Cancel");
					break;
				case ButtonType.YesNo:
					confirmText.text = LanguageManager.Instance.GetString("ui.Yes");
					cancelText.text = LanguageManager.Instance.GetString("ui.No");
					break;
				case ButtonType.SaveCancel:
					confirmText.text = LanguageManager.Instance.GetString("ui.Save");
					cancelText.text = LanguageManager.Instance.GetString("ui.Cancel");
					break;
				// Only the cancel caption is set here, because the Ok variant hides the confirm
				// button; the confirm caption keeps its last text.
				case ButtonType.Ok:
					cancelText.text = LanguageManager.Instance.GetString("ui.Ok");
					break;
			}

		}

		//Static stuff
		public static Confirmation Instance { get { return instance; } }
		private static Confirmation instance;

		private void Awake() {
			// A later Confirmation's Awake replaces the stored instance.
			instance = this;
			gameObject.SetActive(false);
		}
	}
}
