/*
 * Wraps one dialogue actor's row in the actors list, with the name in an input field and the
 * colour in a ColorButton. Changes made through either property setter or through the colour
 * button are raised again as NameChanged and ColorChanged, carrying the current value. Delete
 * hands the actor back to its owning ActorsPanel.
 */
using UnityEngine;
using TMPro;
using RiseUtils;

namespace RiseTalkEditor {
	public class Actor : MonoBehaviour {
		#region Delegates
		public delegate void NameDelegate (string name);
		public delegate void ColorDelegate (Color color);
		#endregion

		#region Properties
		public ActorsPanel ActorsPanel { get; set; }
		public string Name
		{
			get
			{
				return actorName.text;
			}
			set
			{
				actorName.text = value;
				OnNameChanged();
			}
		}
		public Color Color
		{
			get
			{
				return colorButton.Color;
			}
			set
			{
				colorButton.Color = value;
				OnColorChanged();
			}
		}
		#endregion

		#region Public Fields
		public TMP_InputField actorName;
		public ColorButton colorButton;
		#endregion

		#region Events
		public event NameDelegate NameChanged;
		public event ColorDelegate ColorChanged;
		#endregion

		#region MonoBehaviour Messages
		/// <summary>
		/// Forwards colour edits made on the button itself, and not only those made through the
		/// Color setter.
		/// </summary>
		private void Start() {
			colorButton.ColorChanged += OnColorChanged;
		}
		#endregion

		#region Public Methods
		public void OnNameChanged() {
			if (NameChanged != null)
				NameChanged(actorName.text);
		}

		public void OnColorChanged() {
			if (ColorChanged != null)
				ColorChanged(colorButton.Color);
		}

		public void Delete() {
			ActorsPanel.Delete(this);
		}
		#endregion
	}
}
