using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	/// <summary>
	/// One entry of the context menu: its label and the button that runs its action.
	/// </summary>
	public class ContextButton : MonoBehaviour {
		public TextMeshProUGUI text;
		public Button button;

		/// <summary>
		/// The colour of the label.
		/// </summary>
		public Color Color {
			set { text.color = value; }
		}
	}
}
