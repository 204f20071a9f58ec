/*
 * Runs the editor: keyboard shortcuts, saving and loading the RQD project file, exporting RQBD
 * game data, and clearing all editor state. Save and load use a file dialog and pass the chosen
 * path to the RQD serializer. Loading first detaches QuestViewer's listeners and clears
 * everything, then reads the file and re-attaches the listeners. Other scripts reach it through
 * Instance and its categoriesPanel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json.Linq;

namespace RiseQuestEditor
{
	public class QuestManager : MonoBehaviour
	{
		[HideInInspector]
		public string saveName;
		[HideInInspector]
		public string savePath;
		public CategoriesPanel categoriesPanel;

		RQDSerializer rqdSerializer;
		RQBDSerializer rqbdSerializer;

#pragma warning disable IDE0051 // Remover membros privados não utilizados
		IEnumerator Start()
		{
			rqdSerializer = new RQDSerializer();
			rqbdSerializer = new RQBDSerializer();

			int width = Screen.width;
			int height = Screen.height;
			// The window shrinks by four pixels for one frame and is then set back to its original
			// size.
			Screen.SetResolution(width - 4, height - 4, Screen.fullScreen);
			yield return null;
			Screen.SetResolution(width, height, Screen.fullScreen);

			// An InputManager is created only if the scene has none.
			if (FindObjectOfType<InputManager>() == null)
			{
				GameObject inputManager = new GameObject("InputManager");
				inputManager.AddComponent<InputManager>();
			}
		}

		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Tab))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					if (EventSystem.current.currentSelectedGameObject != null)
					{
						// Tab moves focus down and Shift+Tab moves it up through the UI navigation
						// links; the focused object must carry a Selectable.
						Selectable nextSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
						if (nextSelectable != null)
							nextSelectable.Select();
					}
				}
				else
				{
					if (EventSystem.current.currentSelectedGameObject != null)
					{
						Selectable nextSelectable = EventSystem.current.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
						if (nextSelectable != null)
							nextSelectable.Select();
					}
				}
			}

			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.S))
			{
				Save();
			}
		}
#pragma warning restore IDE0051 // Remover membros privados não utilizados

		public void RemoveSelection()
		{
			// Focus is kept on text inputs so typing is not interrupted.
			if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() == null)
				EventSystem.current.SetSelectedGameObject(null);
		}

		public void Save()
		{
			// The first save asks for a path; later saves overwrite the same file.
			if (string.IsNullOrEmpty(savePath))
			{
				RiseUtils.SaveWindow.Instance.Popup(RiseUtils.SaveWindow.Type.Save, "rqd", DoSave);
			}
			else
			{
				DoSave(savePath);
			}
		}

		void DoSave(string path)
		{
			savePath = path;
			saveName = Path.GetFileNameWithoutExtension(savePath);
			rqdSerializer.Save(path);
			MessageManager.Instance.AddMessage("Saved");
		}

		public void Load()
		{
			RiseUtils.SaveWindow.Instance.Popup(RiseUtils.SaveWindow.Type.Open, "rqd", DoLoad);
		}

		void DoLoad(string path)
		{
			// Listeners are detached before clearing and attached again only after the load and
			// the category refresh finish.
			QuestViewer.Instance.RemoveEventListeners();
			Clear();

			savePath = path;
			saveName = Path.GetFileNameWithoutExtension(savePath);
			rqdSerializer.Load(path);

			QuestViewer.Instance.UpdateCategories();
			QuestViewer.Instance.AddEventListeners();
		}

		public void Export()
		{
			// Exporting with an empty quest list shows a message instead of opening the dialog.
			if (QuestList.Instance.quests.Count == 0)
			{
				MessageManager.Instance.AddMessage("No Quest to export");
				return;
			}

			RiseUtils.SaveWindow.Instance.Popup(RiseUtils.SaveWindow.Type.Save, "", DoExport);
		}

		void DoExport(string path)
		{
			// Serializer errors, such as a quest with an empty ID, are shown to the user and
			// logged, not thrown.
			try
			{
				rqbdSerializer.Save(path);
				MessageManager.Instance.AddMessage("Exported");
			}
			catch (Exception e)
			{
				MessageManager.Instance.AddMessage("Error: " + e.Message);
				Debug.LogError(e.Message + e.StackTrace);
			}
		}

		public void Clear()
		{
			// Clears quests, then the shared RiseUtils data, then categories.
			QuestList.Instance.Clear();

			RiseUtils.RiseUtilsManager.Instance.Clear();
			categoriesPanel.Clear();
		}

		#region Unique
		private static QuestManager instance;
		public static QuestManager Instance
		{
			get
			{
				return instance;
			}
		}

		void Awake()
		{
			if (instance == null)
			{
				instance = this;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		#endregion
	}
}
