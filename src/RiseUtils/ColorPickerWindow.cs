/*
 * Shows the picker window, routes each picker value change into the given ColorButton, then seeds
 * the picker with that button's current color.
 */
using UnityEngine;

namespace RiseUtils {
	public class ColorPickerWindow : MonoBehaviour {

		public GUIColorPicker colorPicker;

		public void Open(ColorButton colorButton) {
			gameObject.SetActive(true);

			colorPicker.SetOnValueChangeCallback((Color color) => {
				colorButton.Color = color;
			});
			colorPicker.Color = colorButton.Color;
		}

		public void Close() {
			gameObject.SetActive(false);
		}

		private void Start() {
			Close();
		}
	}
}
