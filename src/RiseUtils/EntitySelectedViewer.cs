/*
 * Shows the entity held by selectEntityCaller as a localized name and icon, or only the select
 * prompt label when none is held. UpdateSelectedEntity runs once in Awake. Any later change of
 * selection shows only after it is called again.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public class EntitySelectedViewer : MonoBehaviour {

		public SelectEntityCaller selectEntityCaller;

		public TMPro.TextMeshProUGUI selectEntityLabel;
		public TMPro.TextMeshProUGUI entityName;
		public Image entityIcon;

		private void Awake() {
			UpdateSelectedEntity();
		}

		public void UpdateSelectedEntity() {
			if(selectEntityCaller.Entity != null) {
				entityName.text = LanguageManager.Instance.GetString("entity." + selectEntityCaller.Entity.entityName);
				entityIcon.sprite = selectEntityCaller.Entity.icon;
				selectEntityLabel.gameObject.SetActive(false);
				entityName.gameObject.SetActive(true);
				entityIcon.gameObject.SetActive(true);
			}
			else {
				Hide();
			}
		}

		private void Hide() {
			selectEntityLabel.gameObject.SetActive(true);
			entityName.gameObject.SetActive(false);
			entityIcon.gameObject.SetActive(false);
		}
	}
}
