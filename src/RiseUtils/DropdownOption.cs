/*
 * One row of an open Dropdown. It shows a label and toggle, and a click passes its id to onClick,
 * which Dropdown sets to its Select; pointer down and up do nothing.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

namespace RiseUtils {
	public class DropdownOption : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler {

		[HideInInspector]
		public int id;
		public Toggle toggle;
		public TMPro.TextMeshProUGUI label;

		public Action<int> onClick;

		public bool IsOn {
			get { return toggle.isOn; }
			set { toggle.isOn = value; }
		}

		public string Label {
			get { return label.text; }
			set { label.text = value; }
		}

		public void OnPointerDown(PointerEventData eventData) {
		}

		public void OnPointerUp(PointerEventData eventData) {
		}

		public void OnPointerClick(PointerEventData eventData) {
			onClick(id);
		}
	}
}
