/*
 * A singleton popup menu built from pooled ContextButton instances, each wired to a caller action,
 * which hides itself on the next click. Callers call Clear, add items, then Show. Clear strips the
 * listeners from every current button, deactivates it and queues it. GetButtonFromPool reuses
 * queued buttons in order before instantiating new ones under content.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RiseUtils;
using UnityEngine;
using UnityEngine.Events;

namespace RiseUtils {
	public class ContextMenu : MonoBehaviour {

		public Vector2 mouseOffset;

		public ContextButton buttonPrefab;
		public RectTransform content;

		private Queue<ContextButton> buttonsPool = new Queue<ContextButton>();
		private List<ContextButton> buttons = new List<ContextButton>();

		public void Clear() {
			SendButtonsToPool();
		}

		public void AddItem(string text, Action action) {
			AddItem(text, action, Color.white);
		}

		public void AddItem(string text, Action action, Color color) {
			ContextButton button = GetButtonFromPool();
			button.text.text = text;
			button.Color = color;

			// The button's earlier listeners were removed when it was pooled, so only this action
			// is attached.
			button.button.onClick.AddListener(() => action());
		}

		public void AddItem(string text, Action<System.Object> action, System.Object obj) {
			AddItem(text, action, obj, Color.white);
		}

		public void AddItem(string text, Action<System.Object> action, System.Object obj, Color color) {
			ContextButton button = GetButtonFromPool();
			button.text.text = text;
			button.Color = color;

			button.button.onClick.AddListener(() => action(obj));
		}

		/// <summary>
		/// Places the menu at the pointer offset by mouseOffset; in any scene other than RiseTalk
		/// or MapEditor the last position is kept.
		/// </summary>
		public void Show() {
			// Stops the close watcher left from a previous Show so only one runs.
			StopAllCoroutines();
			if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.RiseTalk) {
				RiseTalkEditor.DialogueManager.Instance.UpdateContextMousePosition();
				transform.position = RiseTalkEditor.DialogueManager.Instance.GetUIMousePosition() + (Vector3)mouseOffset;
			}
			else if(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor) {
				transform.position = Input.mousePosition + (Vector3)mouseOffset;
			}
			gameObject.SetActive(true);
			StartCoroutine(CloseAnyClick());
		}

		public void Hide() {
			gameObject.SetActive(false);
		}

		private IEnumerator CloseAnyClick() {
			// Waits one frame so the click that opened the menu is not taken as the closing click.
			// It then waits for a left release or a right or middle press, and hides one frame
			// after that.
			yield return null;
			while(!(Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))) {
				yield return null;
			}

			yield return null;
			Hide();
		}
		
		private ContextButton GetButtonFromPool() {
			ContextButton button;

			if(buttonsPool.Count > 0) {
				button = buttonsPool.Dequeue();
				// Moving a reused button to the end keeps the rows in the order items were added.
				button.transform.SetAsLastSibling();
				button.gameObject.SetActive(true);
			}
			else {
				button = Instantiate(buttonPrefab, content);
			}

			buttons.Add(button);
			return button;
		}

		private void SendButtonsToPool() {
			for(int i = 0; i < buttons.Count; i++) {
				buttons[i].button.onClick.RemoveAllListeners();
				buttons[i].gameObject.SetActive(false);
				buttonsPool.Enqueue(buttons[i]);
			}

			buttons.Clear();
		}

		//Static stuff
		public static ContextMenu Instance { get { return instance; } }
		private static ContextMenu instance;

		private void Awake() {
			// A duplicate menu destroys itself, so Instance keeps the first one.
			if(instance != null) {
				Destroy(gameObject);
				return;
			}

			instance = this;
		}
	}
}
