/*
 * A UI swatch that stores a color, forces its alpha to 1, shows it on the image and raises
 * ColorChanged on every assignment.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public class ColorButton : MonoBehaviour {
		public delegate void EmptyDelegate();
		public event EmptyDelegate ColorChanged;

		public Image image;
		private Color color;
		public Color Color {
			get { return color; }
			set {
				color = value;
				color.a = 1;
				image.color = color;
				if(ColorChanged != null) {
					ColorChanged();
				}
			}
		}

		public void OpenColorPicker() {
			RiseUtilsManager.Instance.colorPicker.Open(this);
		}
	}
}
