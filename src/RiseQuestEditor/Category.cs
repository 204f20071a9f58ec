/*
 * Binds one category's name field and colour button; setting Name or Color raises NameChanged or
 * ColorChanged, and Start forwards changes made through the button itself.
 */
using TMPro;
using UnityEngine;

namespace RiseQuestEditor
{
	public class Category : MonoBehaviour, RiseUtils.IDropdownItem
	{
		public TMP_InputField categoryName;
		public RiseUtils.ColorButton colorButton;

		public CategoriesPanel CategoryPanel { get; set; }

		public string Name
		{
			get
			{
				return categoryName.text;
			}

			set
			{
				categoryName.text = value;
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

		public delegate void NameDelegate(string name);
		public event NameDelegate NameChanged;

		public delegate void ColorDelegate(Color color);
		public event ColorDelegate ColorChanged;

		// Use this for initialization
		void Start()
		{
			colorButton.ColorChanged += OnColorChanged;
		}

		public void OnNameChanged()
		{
			if (NameChanged != null)
				NameChanged(categoryName.text);
		}

		public void OnColorChanged()
		{
			if (ColorChanged != null)
				ColorChanged(colorButton.Color);
		}

		public void Delete()
		{
			// Removal goes through the owning panel, so CategoryPanel must be set, which
			// AddCategory does.
			CategoryPanel.Delete(this);
		}
	}
}
