/*
 * A custom dropdown that stores an index into an IDropdownItem array, shows the chosen name on
 * label, and builds option rows from itemTemplate only while open. With haveNoneOption, index -1
 * stands for a localized None entry listed first. Setting Value updates the label, closes the list
 * and raises onValueChanged. SetOptions keeps the selection only if the same item object is still
 * present. Pointer handlers tint the Image by multiplying its starting color by entries of colors.
 */
using System.Collections;
using System.Collections.Generic;
using RiseUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RiseUtils {
	[RequireComponent(typeof(Image))]
	public class Dropdown : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
		public bool haveNoneOption = false;
		public TextMeshProUGUI label;
		public RectTransform template;
		public RectTransform content;
		public DropdownOption itemTemplate;

		public ValueEvent onValueChanged;

		[System.Serializable]
		public class DropdownString : IDropdownItem {
			public string value;
			public string Name { get { return value; } set { this.value = value; } }

			public DropdownString(string value) {
				this.value = value;
			}
		}
		public class ValueEvent : UnityEvent<int> { }

		private IDropdownItem[] options = new IDropdownItem[0];
		public ColorBlock colors = new ColorBlock {
			normalColor = Color.white,
			highlightedColor = new Color32(230, 230, 230, 255),
			pressedColor = new Color32(210, 210, 210, 255),
			disabledColor = new Color32(200, 200, 200, 128),
			colorMultiplier = 1.0f,
			fadeDuration = 1.0f
		};

		private Image image;
		private Color defaultColor;

		private int value;
		private bool open;
		private List<DropdownOption> activeOptions = new List<DropdownOption>();

		private void Awake() {
			// onValueChanged is created in Awake, so listeners have to be added from code after
			// Awake.
			onValueChanged = new ValueEvent();
		}

		private void Start() {
			image = GetComponent<Image>();
			defaultColor = image.color;
			image.color = defaultColor * colors.normalColor;

			template.gameObject.SetActive(false);

			if(options.Length != 0) {
				label.text = (haveNoneOption && value == -1) ? LanguageManager.Instance.GetString("ui.None") : options[value].Name;
			}
		}

		public int Value {
			get { return this.value; }
			set {
				// Values at or above options.Length are ignored and raise no event; e.g. with 3
				// options, Value = 3 does nothing.
				if(value < options.Length) {
					this.value = value;

					if(options.Length != 0) {
						if(haveNoneOption && value == -1) {
							label.text = LanguageManager.Instance.GetString("ui.None");
						}
						else {
							label.text = options[value].Name;
						}
					}
					else {
						if(haveNoneOption) {
							label.text = LanguageManager.Instance.GetString("ui.None");
						}
						else {
							label.text = "";
						}
					}

					// Close also destroys the option rows, so each selection tears down the open
					// list.
					Close();
					onValueChanged.Invoke(value);
				}
			}
		}

		public void SetOptions(IDropdownItem[] options) {
			// The selected item is captured before the array is replaced and then matched with ==,
			// which compares references. Only the same object keeps the selection.
			// SetOptions(string[]) builds new DropdownString objects, so there the selection falls
			// back.
			IDropdownItem toCompare = GetSelectedValue();

			this.options = options;

			bool found = false;
			for(int i = 0; i < this.options.Length; i++) {
				if((toCompare != null) && (this.options[i] == toCompare)) {
					Value = i;
					found = true;
					break;
				}
			}
			if(!found) {
				// The fallback is -1 with a None option and 0 otherwise, and it still raises
				// onValueChanged.
				Value = (haveNoneOption ? -1 : 0);
			}
		}

		public void SetOptions(string[] options) {
			IDropdownItem[] itemOptions = new IDropdownItem[options.Length];
			for(int i = 0; i < options.Length; i++) {
				itemOptions[i] = new DropdownString(options[i]);
			}

			SetOptions(itemOptions);
		}

		public void Open() {
			// With no options nothing opens, even when a None option is enabled.
			if(options.Length == 0) {
				return;
			}

			open = true;

			if(haveNoneOption) {
				DropdownOption newNoneItem = Instantiate(itemTemplate, content, false);
				// The None row's id of -1 makes Select set Value to -1.
				newNoneItem.id = -1;
				newNoneItem.Label = LanguageManager.Instance.GetString("ui.None");
				if(-1 == value) {
					newNoneItem.IsOn = true;
				}
				newNoneItem.onClick = Select;
				activeOptions.Add(newNoneItem);
			}

			for(int i = 0; i < options.Length; i++) {
				DropdownOption newOption = Instantiate(itemTemplate, content, false);
				newOption.id = i;
				newOption.Label = options[i].Name;
				if(i == value) {
					newOption.IsOn = true;
				}
				newOption.onClick = Select;
				activeOptions.Add(newOption);
			}

			template.gameObject.SetActive(true);
			// The watcher closes the list on the first left-button release after this frame.
			StartCoroutine(CheckInput());
		}

		public void Close() {
			open = false;
			if(template) {
				template.gameObject.SetActive(false);
			}
			// Rows are destroyed rather than pooled, so each Open instantiates them again.
			Clear();
		}

		public IDropdownItem GetSelectedValue() {
			if(options.Length != 0) {
				if(haveNoneOption && value == -1) {
					return null;
				}
				return options[value];
			}

			return null;
		}

		public IDropdownItem GetValue(int index) {
			if(options.Length > index) {
				return options[index];
			}

			return null;
		}

		private void Select(int id) {
			Value = id;
		}

		public bool SelectByName(string name) {
			for(int i = 0; i < options.Length; i++) {
				// The first exact name match wins, so with duplicate names the lower index is
				// selected.
				if(options[i].Name == name) {
					Select(i);
					return true;
				}
			}

			return false;
		}

		public void Clear() {
			foreach(DropdownOption option in activeOptions) {
				Destroy(option.gameObject);
			}

			activeOptions.Clear();
		}

		//Input checking
		private IEnumerator CheckInput() {
			yield return null;
			while(!Input.GetMouseButtonUp(0)) {
				yield return null;
			}

			yield return null;
			Close();
		}

		public void OnPointerDown(PointerEventData eventData) {
			// Tints multiply defaultColor by a ColorBlock entry; e.g. a white base times pressed
			// 210 grey gives about 0.82 on each channel.
			image.color = defaultColor * colors.pressedColor;
		}

		public void OnPointerUp(PointerEventData eventData) {
			image.color = defaultColor * colors.highlightedColor;
		}

		public void OnPointerClick(PointerEventData eventData) {
			if(open) {
				Close();
			}
			else {
				Open();
			}
		}

		public void OnPointerEnter(PointerEventData eventData) {
			image.color = defaultColor * colors.highlightedColor;
		}

		public void OnPointerExit(PointerEventData eventData) {
			image.color = defaultColor * colors.normalColor;
		}
	}
}
