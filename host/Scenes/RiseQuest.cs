// Scene "RiseQuest": the quest editor — quest list, quest and stage viewer, categories, languages, save/open/export.
using UnityEngine;

namespace GameHostProgram
{
	static class RiseQuestScene
	{
		/// <summary>
		/// Q prefixes every component name in this scene, so Q + "QuestManager" names
		/// RiseQuestEditor.QuestManager.
		/// </summary>
		const string Q = "RiseQuestEditor.";

		[Scene("RiseQuest")]
		public static void Build(SceneBuilder b)
		{
			// Basics returns the canvas that every panel below is built on.
			SceneObject canvas = EditorParts.Basics(b, "RiseQuest");
			// The File menu's New, Open, Save and Export buttons call Clear, Load, Save and Export
			// on this manager.
			SceneObject manager = b.Root("QuestManager", Q + "QuestManager");
			EditorParts.RiseUtils(b, canvas);

			// Categories
			SceneObject categories = canvas.Child("CategoriesPanel", "Animator", Q + "CategoriesPanel");
			SceneObject categoryContent = categories.Child("Content", "VerticalLayoutGroup");
			// Category is a template handed to the panel as categoryPrefab; its name input calls
			// OnNameChanged and its X button calls Delete, both on the template's own Category
			// component.
			SceneObject category = b.Template("Category", "RectTransform", Q + "Category");
			SceneObject categoryName = EditorParts.Input(category, "Name", category, Q + "Category", "OnNameChanged");
			SceneObject colorButton = EditorParts.ColorButton(category, "Color");
			EditorParts.Button(category, "Delete", "X", category, Q + "Category", "Delete");
			category.Set(Q + "Category", "categoryName", categoryName).Set(Q + "Category", "colorButton", colorButton);
			EditorParts.Button(categories, "Add", "+", categories, Q + "CategoriesPanel", "AddCategoryFromButton");
			// The panel is its own anim; predefinedColors holds five colors given as RGB fractions
			// from 0 to 1, each with Color's default alpha of 1.
			categories.Set(Q + "CategoriesPanel", "anim", categories).Set(Q + "CategoriesPanel", "content", categoryContent)
				.Set(Q + "CategoriesPanel", "categoryPrefab", category)
				.Set(Q + "CategoriesPanel", "predefinedColors", new object[] { new Color(0.86f, 0.36f, 0.36f), new Color(0.36f, 0.66f, 0.86f),
					new Color(0.45f, 0.78f, 0.42f), new Color(0.93f, 0.76f, 0.33f), new Color(0.65f, 0.47f, 0.82f) });
			// The toggle button sits on the canvas, outside the panel, and calls Toogle on the
			// panel.
			EditorParts.Button(canvas, "CategoriesButton", "Categories", categories, Q + "CategoriesPanel", "Toogle");
			manager.Set(Q + "QuestManager", "categoriesPanel", categories);

			// Quest list
			SceneObject list = canvas.Child("QuestList", "Animator", Q + "QuestList");
			// The search name field calls Search on onValueChanged, so the list is searched as the
			// text changes.
			SceneObject searchName = EditorParts.Input(list, "SearchName", list, Q + "QuestList", "Search", "onValueChanged");
			// No listener is wired on the category dropdown; QuestList receives it as
			// searchCategory.
			SceneObject searchCategory = EditorParts.Dropdown(b, list, "SearchCategory");
			SceneObject listContent = list.Child("Content", "VerticalLayoutGroup");
			EditorParts.Button(list, "AddQuest", "Add Quest", list, Q + "QuestList", "AddQuest");
			EditorParts.Button(list, "Search", "Search", list, Q + "QuestList", "OpenSearchBox");
			EditorParts.Button(list, "CloseSearch", "Close Search", list, Q + "QuestList", "CloseSearchBox");
			// Each quest row's click calls Select on its own Quest component; the side and top
			// images are handed over as the category color fields.
			SceneObject quest = b.Template("Quest", "Image", "Button", Q + "Quest");
			SceneObject questName = EditorParts.Text(quest, "Name");
			SceneObject side = quest.Child("SideColor", "Image");
			SceneObject top = quest.Child("TopColor", "Image");
			quest.Set(Q + "Quest", "questName", questName).Set(Q + "Quest", "categorySideColor", side).Set(Q + "Quest", "categoryTopColor", top);
			quest.Listen("Button", "onClick", quest, Q + "Quest", "Select");
			list.Set(Q + "QuestList", "searchName", searchName).Set(Q + "QuestList", "searchCategory", searchCategory)
				.Set(Q + "QuestList", "listAnim", list).Set(Q + "QuestList", "content", listContent).Set(Q + "QuestList", "questPrefab", quest);

			// Built after the list and before the file menu and shared windows.
			QuestViewer(b, canvas);

			// File menu
			SceneObject menu = canvas.Child("Menu");
			EditorParts.Button(menu, "New", "New", manager, Q + "QuestManager", "Clear");
			EditorParts.Button(menu, "Open", "Open", manager, Q + "QuestManager", "Load");
			EditorParts.Button(menu, "Save", "Save", manager, Q + "QuestManager", "Save");
			EditorParts.Button(menu, "Export", "Export", manager, Q + "QuestManager", "Export");

			// The item and entity pickers, save window and confirmation come last; SelectItem is
			// called with true as its last argument.
			EditorParts.SelectItem(b, canvas, true);
			EditorParts.SelectEntity(b, canvas);
			EditorParts.SaveWindow(b, canvas);
			EditorParts.Confirmation(b, canvas);
		}

		/// <summary>The selected quest: names, category, first stage, the stage list and the selected stage with its
		/// description, objectives, variables and rewards.</summary>
		static SceneObject QuestViewer(SceneBuilder b, SceneObject canvas)
		{
			// V names the viewer's component, and every listener and field below goes to it.
			const string V = Q + "QuestViewer";
			SceneObject viewer = canvas.Child("QuestViewer", V);
			SceneObject questTitle = EditorParts.Text(viewer, "QuestTitle");
			// The quest name input and its FieldReference are siblings, handed over as questName
			// and questNameRef.
			SceneObject questName = EditorParts.Input(viewer, "QuestName", viewer, V, "QuestNameChanged");
			SceneObject questNameRef = EditorParts.FieldReference(viewer, "QuestNameRef");
			SceneObject questID = EditorParts.Input(viewer, "QuestID", viewer, V, "QuestIDChanged");
			SceneObject category = EditorParts.Dropdown(b, viewer, "Category");
			SceneObject firstStage = EditorParts.Dropdown(b, viewer, "FirstStage");
			SceneObject sideColor = viewer.Child("CategorySideColor", "Image");
			SceneObject topColor = viewer.Child("CategoryTopColor", "Image");
			EditorParts.Button(viewer, "DeleteQuest", "Delete Quest", viewer, V, "DeleteQuest");

			SceneObject stageList = viewer.Child("StageList");
			SceneObject stageListContent = stageList.Child("Content", "ContentSizeFitter");
			// The AddStage button is also passed as addStageButton.
			SceneObject addStage = EditorParts.Button(stageList, "AddStage", "+", viewer, V, "AddStage");

			// Stage holds the selected stage's fields; all their listeners call the viewer, not
			// the stage object.
			SceneObject stage = viewer.Child("Stage", "VerticalLayoutGroup");
			SceneObject stageTitle = EditorParts.Text(stage, "StageTitle");
			SceneObject stageID = EditorParts.Input(stage, "StageID", viewer, V, "StageIDChanged");
			// DescriptionType offers Unique and Copy Stage, index 0 and 1; each change calls
			// DescriptionTypeChanged.
			SceneObject descriptionType = EditorParts.TmpDropdown(stage, "DescriptionType", new[] { "Unique", "Copy Stage" }, viewer, V, "DescriptionTypeChanged");
			// Description groups the text input and its FieldReference and is handed over as
			// descriptionContent.
			SceneObject descriptionContent = stage.Child("Description");
			SceneObject description = EditorParts.Input(descriptionContent, "Text", viewer, V, "DescriptionChanged");
			SceneObject descriptionRef = EditorParts.FieldReference(descriptionContent, "DescriptionRef");
			SceneObject copyStageID = EditorParts.Input(stage, "CopyStageID", viewer, V, "CopyStageIDChanged");
			// Autocomplete pairs with the CompleteStage input below, each with its own change
			// handler.
			SceneObject autocomplete = EditorParts.Toggle(stage, "Autocomplete", "Autocomplete", viewer, V, "AutocompleteChanged");
			SceneObject completeStage = EditorParts.Input(stage, "CompleteStage", viewer, V, "AutocompleteStageChanged");
			SceneObject objectives = stage.Child("Objectives", "VerticalLayoutGroup");
			EditorParts.Button(stage, "AddObjective", "Add Objective", viewer, V, "AddObjective");
			SceneObject variables = stage.Child("Variables", "VerticalLayoutGroup");
			EditorParts.Button(stage, "AddVariable", "Add Variable", viewer, V, "AddVariable");
			SceneObject rewards = stage.Child("Rewards", "VerticalLayoutGroup");
			EditorParts.Button(stage, "AddReward", "Add Reward", viewer, V, "AddReward");
			EditorParts.Button(stage, "DeleteStage", "Delete Stage", viewer, V, "DeleteStage");

			// This call builds all four templates (objective, stage button, variable, reward) and
			// hands them to the viewer.
			return viewer.Set(V, "questName", questName).Set(V, "questID", questID).Set(V, "category", category).Set(V, "firstStage", firstStage)
				.Set(V, "questTitle", questTitle).Set(V, "stageContent", stage).Set(V, "stageTitle", stageTitle).Set(V, "stageID", stageID)
				.Set(V, "descriptionType", descriptionType).Set(V, "copyStageID", copyStageID).Set(V, "description", description)
				.Set(V, "autocomplete", autocomplete).Set(V, "completeStage", completeStage).Set(V, "descriptionContent", descriptionContent)
				.Set(V, "variableListContent", variables).Set(V, "rewardListContent", rewards).Set(V, "stageListParent", stageList)
				.Set(V, "stageListContent", stageListContent).Set(V, "objectiveContent", objectives).Set(V, "addStageButton", addStage)
				.Set(V, "categorySideColor", sideColor).Set(V, "categoryTopColor", topColor)
				.Set(V, "questNameRef", questNameRef).Set(V, "descriptionRef", descriptionRef)
				.Set(V, "objectivePrefab", Objective(b)).Set(V, "stagePrefab", StageButton(b, viewer))
				.Set(V, "variablePrefab", Variable(b)).Set(V, "rewardPrefab", Reward(b));
		}

		static SceneObject Objective(SceneBuilder b)
		{
			const string O = Q + "ObjectiveViewer";
			SceneObject o = b.Template("ObjectiveViewer", "RectTransform", O);
			SceneObject id = EditorParts.Input(o, "ID", o, O, "OnIdChanged");
			SceneObject name = EditorParts.Input(o, "Name", o, O, "OnNameChanged");
			SceneObject nameRef = EditorParts.FieldReference(o, "NameRef");
			SceneObject optional = EditorParts.Toggle(o, "Optional", "Optional", o, O, "OnOptionalChanged");
			// The type options keep this order, so index 3 is Event and index 5 is Boolean.
			SceneObject type = EditorParts.TmpDropdown(o, "Type", new[] { "Collect", "Deliver", "Kill", "Event", "Int", "Boolean" }, o, O, "OnTypeChanged");
			SceneObject boolValue = EditorParts.TmpDropdown(o, "BoolValue", new[] { "False", "True" }, o, O, "OnBoolValueChanged");
			SceneObject quantity = EditorParts.Input(o, "Quantity", o, O, "OnQuantityChanged");
			SceneObject eventName = EditorParts.Input(o, "EventName", o, O, "OnEventNameChanged");
			// EventNameLabel carries LanguageTextPro but no langCode is set here.
			SceneObject eventNameLang = o.Child("EventNameLabel", "TextMeshProUGUI", "LanguageTextPro");
			SceneObject item = EditorParts.ItemCaller(o, "Item");
			// The item and entity pickers report through their ItemChanged and EntityChanged
			// events rather than a button click.
			item.Listen("RiseUtils.SelectItemCaller", "ItemChanged", o, O, "OnItemChanged");
			SceneObject entity = EditorParts.EntityCaller(o, "Entity");
			entity.Listen("RiseUtils.SelectEntityCaller", "EntityChanged", o, O, "OnEntityChanged");
			EditorParts.Button(o, "Delete", "X", o, O, "Delete");
			return o.Set(O, "objectiveName", name).Set(O, "objectiveID", id).Set(O, "objectiveType", type).Set(O, "boolValue", boolValue)
				.Set(O, "quantity", quantity).Set(O, "eventName", eventName).Set(O, "eventNameLang", eventNameLang)
				.Set(O, "itemCaller", item).Set(O, "entityCaller", entity).Set(O, "objectiveNameRef", nameRef).Set(O, "optional", optional);
		}

		static SceneObject StageButton(SceneBuilder b, SceneObject viewer)
		{
			const string S = Q + "QuestStageViewer";
			SceneObject s = b.Template("QuestStageViewer", "Image", "Button", S);
			SceneObject label = EditorParts.Text(s, "Label");
			s.Listen("Button", "onClick", s, S, "Select");
			// image points at the button object itself; selectedColor is (0.8, 0.9, 1) with alpha
			// 1.
			return s.Set(S, "stageLabel", label).Set(S, "image", s).Set(S, "questViewer", viewer)
				.Set(S, "selectedColor", new Color(0.8f, 0.9f, 1f));
		}

		static SceneObject Variable(SceneBuilder b)
		{
			const string W = Q + "VariableViewer";
			SceneObject v = b.Template("VariableViewer", "RectTransform", W);
			SceneObject name = EditorParts.Input(v, "Name", v, W, "OnChanged");
			SceneObject value = EditorParts.Input(v, "Value", v, W, "OnChanged");
			// Type is the only dropdown here without a listener; name, value and bool edits all
			// call the same OnChanged.
			SceneObject type = EditorParts.TmpDropdown(v, "Type", new[] { "String", "Bool", "Int", "Float" });
			SceneObject boolValue = EditorParts.TmpDropdown(v, "BoolValue", new[] { "False", "True" }, v, W, "OnChanged");
			EditorParts.Button(v, "Delete", "X", v, W, "Delete");
			return v.Set(W, "nameField", name).Set(W, "valueField", value).Set(W, "typeDropdown", type).Set(W, "boolDropdown", boolValue);
		}

		static SceneObject Reward(SceneBuilder b)
		{
			const string R = Q + "RewardViewer";
			SceneObject r = b.Template("RewardViewer", "RectTransform", R);
			// Reward types are Item and Int, index 0 and 1.
			SceneObject type = EditorParts.TmpDropdown(r, "Type", new[] { "Item", "Int" }, r, R, "OnTypeChanged");
			SceneObject name = EditorParts.Input(r, "Name", r, R, "OnNameChanged");
			SceneObject quantity = EditorParts.Input(r, "Quantity", r, R, "OnQuantityChanged");
			SceneObject item = EditorParts.ItemCaller(r, "Item");
			item.Listen("RiseUtils.SelectItemCaller", "ItemChanged", r, R, "OnItemChanged");
			// ObjectiveID edits call OnObjectiveIdChanged on the reward's own component.
			SceneObject objectiveID = EditorParts.Input(r, "ObjectiveID", r, R, "OnObjectiveIdChanged");
			EditorParts.Button(r, "Delete", "X", r, R, "Delete");
			return r.Set(R, "rewardType", type).Set(R, "rewardName", name).Set(R, "quantity", quantity).Set(R, "itemCaller", item)
				.Set(R, "objectiveID", objectiveID);
		}
	}
}
