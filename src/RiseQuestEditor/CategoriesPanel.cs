/*
 * Holds the editor's list of categories, creates them from a prefab under the content transform,
 * and raises CatChanged on any add or rename and CatDeleted on deletion, so quest lists can
 * refresh their category dropdowns.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RiseQuestEditor
{
	public class CategoriesPanel : RiseUtils.SidePanel
	{
		public List<Category> categories = new List<Category>();

		public RectTransform content;

		public new delegate void EmptyDelegate();
		public event EmptyDelegate CatChanged;

		public delegate void CatDeleteDelegate(Category variable);
		public event CatDeleteDelegate CatDeleted;

		public Category categoryPrefab;
		[ColorUsage(false)]
		public Color[] predefinedColors;

		public void OnCatChanged()
		{
			if (CatChanged != null)
				CatChanged.Invoke();
		}

		public void AddCategoryFromButton()
		{
			AddCategory();
		}

		public Category AddCategory()
		{
			Category category = Instantiate(categoryPrefab, content, false);
			// Colours cycle through the presets; with four presets, the fifth category (Count 4)
			// gets colour index 0 again.
			category.Color = predefinedColors[categories.Count % predefinedColors.Length];
			category.CategoryPanel = this;
			categories.Add(category);
			category.categoryName.onEndEdit.AddListener(CatNameChanged);
			OnCatChanged();
			return category;
		}

		public Category GetCategoryByName(string name)
		{
			for (int i = 0; i < categories.Count; i++)
			{
				if (categories[i].Name == name)
					return categories[i];
			}
			return null;
		}

		public void CatNameChanged(string name)
		{
			OnCatChanged();
		}

		public void OnCatDeleted(Category category)
		{
			if (CatDeleted != null)
				CatDeleted(category);
		}

		public void Delete(Category category)
		{
			// The category leaves the list before CatDeleted fires, so handlers see the updated
			// list.
			categories.Remove(category);

			OnCatDeleted(category);

			Destroy(category.gameObject);
		}

		public void Clear()
		{
			// Clear raises no events; listeners must refresh on their own.
			for (int i = 0; i < categories.Count; i++)
				Destroy(categories[i].gameObject);
			categories.Clear();
		}
	}
}
