// Scene "RiseTalk": the dialogue editor — node grid with the start node, node and transition prefabs, actors, variables,
// languages, node parameters, save/open/export.
using UnityEngine;

namespace GameHostProgram
{
	static class RiseTalkScene
	{
		/// <summary>
		/// Prefix for every editor component name; the first string given to Set and Listen, and
		/// the component argument of the EditorParts buttons, names a component on the target
		/// object, so T + "Actor" addresses the Actor component.
		/// </summary>
		const string T = "RiseTalkEditor.";
		/// <summary>
		/// The manager's component name, used both to add it and to address its fields and button
		/// methods.
		/// </summary>
		const string M = T + "DialogueManager";

		[Scene("RiseTalk")]
		public static void Build(SceneBuilder b)
		{
			// The UI canvas from Basics is the parent of the panels, menus and windows below;
			// RiseUtils is built under it and later handed to the manager.
			SceneObject canvas = EditorParts.Basics(b, "RiseTalk");
			SceneObject riseUtils = EditorParts.RiseUtils(b, canvas);
			// Created empty here and wired only at the end, once every object it refers to exists.
			SceneObject manager = b.Root("DialogueManager", M);

			// The grid: its own canvas with the transitions under the nodes; clicks on the empty grid go to GridEvents.
			SceneObject grid = b.Root("GridCanvas", "Canvas", "GraphicRaycaster");
			// The background Image with GridEvents sits on the grid canvas, apart from the UI
			// canvas, which has its own GraphicRaycaster.
			SceneObject background = grid.Child("Grid", "Image", T + "GridEvents");
			background.Rect(0, 0, 1, 1);
			// Transitions is created before Nodes, and Unity UI draws later siblings on top, so
			// links stay under the nodes.
			SceneObject transitions = grid.Child("Transitions");
			SceneObject nodes = grid.Child("Nodes");
			// The start node in the scene is a plain node without an actor selector; the manager
			// also gets a separate start-node template further down.
			SceneObject startNode = Node(b, nodes.Child("StartNode"), "StartNode", false);
			startNode.Set(T + "StartNode", "color", new Color(0.4f, 0.8f, 0.4f));

			SceneObject icon = canvas.Child("CreatingNodeIcon", T + "CreatingNodeIcon", "Image");
			// The icon's own object goes into its image field, so the component refers to the
			// Image on the same object.
			icon.Set(T + "CreatingNodeIcon", "image", icon);

			// Actors
			SceneObject actors = canvas.Child("ActorsPanel", "Animator", T + "ActorsPanel");
			SceneObject actorContent = actors.Child("Content", "VerticalLayoutGroup");
			// A template, not a child of the panel; ActorsPanel receives it as actorPrefab
			// together with the content object.
			SceneObject actor = b.Template("Actor", "RectTransform", T + "Actor");
			// Name edits and the delete button both call back into the same actor's Actor
			// component.
			SceneObject actorName = EditorParts.Input(actor, "Name", actor, T + "Actor", "OnNameChanged");
			SceneObject actorColor = EditorParts.ColorButton(actor, "Color");
			EditorParts.Button(actor, "Delete", "X", actor, T + "Actor", "Delete");
			actor.Set(T + "Actor", "actorName", actorName).Set(T + "Actor", "colorButton", actorColor);
			EditorParts.Button(actors, "Add", "+", actors, T + "ActorsPanel", "AddActorFromButton");
			// anim points at the panel itself, whose Animator was added with it; predefinedColors
			// holds five colours as an object array.
			actors.Set(T + "ActorsPanel", "anim", actors).Set(T + "ActorsPanel", "content", actorContent).Set(T + "ActorsPanel", "actorPrefab", actor)
				.Set(T + "ActorsPanel", "predefinedColors", new object[] { new Color(0.86f, 0.36f, 0.36f), new Color(0.36f, 0.66f, 0.86f),
					new Color(0.45f, 0.78f, 0.42f), new Color(0.93f, 0.76f, 0.33f), new Color(0.65f, 0.47f, 0.82f) });
			// The toggle button lives on the canvas, outside the panel, and calls the panel's
			// method named Toogle.
			EditorParts.Button(canvas, "ActorsButton", "Actors", actors, T + "ActorsPanel", "Toogle");

			// Node parameters
			SceneObject parameters = canvas.Child("ParametersPanel", "Animator", T + "ParametersPanel");
			SceneObject parameterContent = parameters.Child("Content", "VerticalLayoutGroup");
			// Same pattern as the actors: a template row handed to the panel as parameterPrefab.
			SceneObject parameter = b.Template("NodeParameter", "RectTransform", T + "NodeParameter");
			// Key and value edits both call OnValueChanged, so one method on the row handles
			// either field.
			SceneObject key = EditorParts.Input(parameter, "Key", parameter, T + "NodeParameter", "OnValueChanged");
			SceneObject value = EditorParts.Input(parameter, "Value", parameter, T + "NodeParameter", "OnValueChanged");
			EditorParts.Button(parameter, "Remove", "X", parameter, T + "NodeParameter", "Remove");
			parameter.Set(T + "NodeParameter", "keyField", key).Set(T + "NodeParameter", "valueField", value);
			EditorParts.Button(parameters, "Add", "+", parameters, T + "ParametersPanel", "AddParameter");
			// The panel has its own close button, besides the per-node parameters button built in
			// Node.
			EditorParts.Button(parameters, "Close", "X", parameters, T + "ParametersPanel", "Close");
			parameters.Set(T + "ParametersPanel", "anim", parameters).Set(T + "ParametersPanel", "content", parameterContent)
				.Set(T + "ParametersPanel", "parameterPrefab", parameter);

			// File menu and node buttons
			SceneObject menu = canvas.Child("Menu");
			// All four file actions are methods on the manager.
			EditorParts.Button(menu, "New", "New", manager, M, "NewDialogue");
			EditorParts.Button(menu, "Open", "Open", manager, M, "Load");
			EditorParts.Button(menu, "Save", "Save", manager, M, "Save");
			EditorParts.Button(menu, "Export", "Export", manager, M, "Export");
			SceneObject create = canvas.Child("NodeButtons", "VerticalLayoutGroup");
			// Each type name gives the button's name, label and method: "Quest" makes QuestNode,
			// labelled Quest, calling StartCreatingQuestNode, so a new node type needs a manager
			// method with exactly that name.
			foreach (string type in new[] { "Text", "Choice", "Random", "Variable", "Condition", "Quest", "Tech", "Code" })
				EditorParts.Button(create, type + "Node", type, manager, M, "StartCreating" + type + "Node");

			// Everything the manager reaches is set here; the node and transition templates come
			// from the builders below, each built once per scene build, and gridRadius goes in as
			// a float.
			manager.Set(M, "riseUtilsManager", riseUtils).Set(M, "uiCanvas", canvas).Set(M, "gridCanvas", grid)
				.Set(M, "nodesTransform", nodes).Set(M, "transitionsTransform", transitions).Set(M, "startNode", startNode)
				.Set(M, "creatingNodeIcon", icon).Set(M, "actorsPanel", actors).Set(M, "gridRadius", 5000f)
				.Set(M, "transitionPrefab", Transition(b))
				.Set(M, "startNodePrefab", Node(b, b.Template("StartNode"), "StartNode", false).Set(T + "StartNode", "color", new Color(0.4f, 0.8f, 0.4f)))
				.Set(M, "textNodePrefab", TextNode(b)).Set(M, "randomNodePrefab", Node(b, b.Template("RandomNode"), "RandomNode", false))
				.Set(M, "choiceNodePrefab", ChoiceNode(b)).Set(M, "variableNodePrefab", VariableNode(b))
				.Set(M, "conditionNodePrefab", ConditionNode(b)).Set(M, "questNodePrefab", QuestNode(b))
				.Set(M, "techNodePrefab", TechNode(b)).Set(M, "codeNodePrefab", CodeNode(b));

			// The shared context menu, save window and confirmation come from EditorParts and are
			// added last to the UI canvas.
			EditorParts.ContextMenu(b, canvas);
			EditorParts.SaveWindow(b, canvas);
			EditorParts.Confirmation(b, canvas);
		}

		/// <summary>What every node has: the node component, its drag handle (an actor selector on text and choice
		/// nodes), the selection frame and the add-transition, delete and parameters buttons.</summary>
		static SceneObject Node(SceneBuilder b, SceneObject node, string type, bool actorSelector)
		{
			// The node's own component is T + type, e.g. T + "TextNode", so type must be the exact
			// component name.
			string component = T + type;
			node.Add("Image", component);
			// The header carries either ActorSelector or NodeDrag; drag names the same component,
			// so the Set calls below reach whichever one was added.
			SceneObject header = node.Child("Header", "Image", actorSelector ? T + "ActorSelector" : T + "NodeDrag");
			string drag = actorSelector ? T + "ActorSelector" : T + "NodeDrag";
			// Both the node and Transform fields point at the node object, not at the header.
			header.Set(drag, "node", node).Set(drag, "Transform", node);
			if (actorSelector)
			{
				// Only actor-selector headers get an ActorName text, which TextNode later reads
				// through Part.
				SceneObject actorName = EditorParts.Text(header, "ActorName");
				// No actor until the user picks one with the right button.
				header.Set(drag, "actorName", actorName).Set(drag, "backgrounds", new object[] { header }).Set(drag, "actor", null);
			}
			SceneObject selection = node.Child("Selection", "Image");
			// The add-transition, delete and parameters buttons call methods on the node's own
			// component, so every node type needs AddTransition, Delete and OpenParametersPanel.
			SceneObject transition = EditorParts.Button(node, "AddTransition", "+", node, component, "AddTransition");
			SceneObject delete = EditorParts.Button(node, "Delete", "X", node, component, "Delete");
			SceneObject parameters = EditorParts.Button(node, "Parameters", "P", node, component, "OpenParametersPanel");
			// nodeDrag receives the header, whichever component it carries.
			return node.Set(component, "nodeDrag", header).Set(component, "selection", selection).Set(component, "transitionButton", transition)
				.Set(component, "deleteButton", delete).Set(component, "parameterButton", parameters);
		}

		/// <summary>A component on a child of a node (by path), for the node's own fields.</summary>
		static T Part<T>(SceneObject node, string path) where T : Component
		{
			// The path is relative to the node, such as "Header/ActorName", and must already
			// exist; a missing child makes Find return null, and GetComponent then fails.
			return node.Transform.Find(path).GetComponent<T>();
		}

		static SceneObject TextNode(SceneBuilder b)
		{
			const string C = T + "TextNode";
			// Built with an actor selector, which the Header/ActorName lookup below depends on.
			SceneObject node = Node(b, b.Template("TextNode"), "TextNode", true);
			SceneObject text = EditorParts.Input(node, "Text", node, C, "EndTextEdit");
			// Select and deselect of the text field are routed to the node as well.
			text.Listen("TMP_InputField", "onSelect", node, C, "OnTextSelect").Listen("TMP_InputField", "onDeselect", node, C, "OnTextDeselect");
			// The reference field is plain: no handler is attached to its input.
			SceneObject reference = node.Child("Reference");
			SceneObject referenceInput = EditorParts.Input(reference, "Text");
			// actor takes the TextMeshProUGUI on ActorName, and header takes the Header's Image.
			return node.Set(C, "text", text).Set(C, "reference", reference).Set(C, "referenceInput", referenceInput)
				.Set(C, "actor", Part<TMPro.TextMeshProUGUI>(node, "Header/ActorName")).Set(C, "header", Part<UnityEngine.UI.Image>(node, "Header"));
		}

		static SceneObject ChoiceNode(SceneBuilder b)
		{
			const string C = T + "ChoiceNode";
			const string H = T + "Choice";
			// Choice nodes also get an actor selector.
			SceneObject node = Node(b, b.Template("ChoiceNode"), "ChoiceNode", true);
			SceneObject add = EditorParts.Button(node, "AddChoice", "+", node, C, "AddChoiceFromButton");
			// Each choice row is its own template with text, delete, add-transition and reference,
			// all addressed through the Choice component.
			SceneObject choice = b.Template("Choice", "RectTransform", H);
			SceneObject text = EditorParts.Input(choice, "Text", choice, H, "EndTextEdit");
			text.Listen("TMP_InputField", "onSelect", choice, H, "OnTextSelect").Listen("TMP_InputField", "onDeselect", choice, H, "OnTextDeselect");
			SceneObject delete = EditorParts.Button(choice, "Delete", "X", choice, H, "Delete");
			// Choices carry their own add-transition button besides the node's.
			SceneObject transition = EditorParts.Button(choice, "AddTransition", "+", choice, H, "AddTransition");
			SceneObject reference = choice.Child("Reference");
			SceneObject referenceInput = EditorParts.Input(reference, "Text");
			choice.Set(H, "text", text).Set(H, "deleteButton", delete).Set(H, "transitionButton", transition)
				.Set(H, "reference", reference).Set(H, "referenceInput", referenceInput);
			return node.Set(C, "choicePrefab", choice).Set(C, "addChoiceButton", add);
		}

		static SceneObject VariableNode(SceneBuilder b)
		{
			const string C = T + "VariableNode";
			SceneObject node = Node(b, b.Template("VariableNode"), "VariableNode", false);
			// Title carries LanguageTextPro and is given to the node as headerText.
			SceneObject title = node.Child("Title", "TextMeshProUGUI", "LanguageTextPro");
			SceneObject variable = EditorParts.Dropdown(b, node, "Variable");
			// The value container groups the operation, bool and field controls and is handed over
			// whole as valueContainer.
			SceneObject valueContainer = node.Child("Value");
			SceneObject operation = EditorParts.Dropdown(b, valueContainer, "Operation");
			SceneObject boolValue = EditorParts.Dropdown(b, valueContainer, "Bool");
			SceneObject valueField = EditorParts.Input(valueContainer, "Field");
			// color and eventColor are two preset colours; image is the Header's Image.
			return node.Set(C, "varDropdown", variable).Set(C, "valueContainer", valueContainer).Set(C, "operationDropdown", operation)
				.Set(C, "boolDropdown", boolValue).Set(C, "valueField", valueField).Set(C, "headerText", title)
				.Set(C, "image", Part<UnityEngine.UI.Image>(node, "Header"))
				.Set(C, "color", new Color(0.55f, 0.75f, 0.95f)).Set(C, "eventColor", new Color(0.95f, 0.6f, 0.3f));
		}

		static SceneObject ConditionNode(SceneBuilder b)
		{
			const string C = T + "ConditionNode";
			const string E = T + "Expression";
			SceneObject node = Node(b, b.Template("ConditionNode"), "ConditionNode", false);
			// The expression-type dropdown sits on the node, and the "-" button adds a failure
			// transition.
			SceneObject expressionType = EditorParts.Dropdown(b, node, "ExpressionType");
			SceneObject add = EditorParts.Button(node, "AddExpression", "+", node, C, "AddExpressionFromButton");
			SceneObject failure = EditorParts.Button(node, "AddFailureTransition", "-", node, C, "AddFailureTransition");
			// Each expression is a template row; its Quest child holds a label and a field apart
			// from the variable value.
			SceneObject expression = b.Template("Expression", "RectTransform", E);
			SceneObject label = EditorParts.Text(expression, "Label");
			SceneObject variable = EditorParts.Dropdown(b, expression, "Variable");
			SceneObject comparator = EditorParts.Dropdown(b, expression, "Comparator");
			SceneObject boolValue = EditorParts.Dropdown(b, expression, "Bool");
			// Edits to the value and to the quest field both call the expression's OnValueChanged.
			SceneObject valueField = EditorParts.Input(expression, "Value", expression, E, "OnValueChanged");
			SceneObject quest = expression.Child("Quest");
			SceneObject questLang = quest.Child("Label", "TextMeshProUGUI", "LanguageTextPro");
			SceneObject questField = EditorParts.Input(quest, "Field", expression, E, "OnValueChanged");
			SceneObject delete = EditorParts.Button(expression, "Delete", "X", expression, E, "Delete");
			expression.Set(E, "varDropdown", variable).Set(E, "comparatorType", comparator).Set(E, "boolDropdown", boolValue)
				.Set(E, "valueField", valueField).Set(E, "label", label).Set(E, "questContainer", quest).Set(E, "questField", questField)
				.Set(E, "questLang", questLang).Set(E, "deleteButton", delete);
			return node.Set(C, "expressionPrefab", expression).Set(C, "addExpressionButton", add).Set(C, "failureTransitionButton", failure)
				.Set(C, "expressionType", expressionType);
		}

		static SceneObject QuestNode(SceneBuilder b)
		{
			const string C = T + "QuestNode";
			SceneObject node = Node(b, b.Template("QuestNode"), "QuestNode", false);
			SceneObject questID = EditorParts.Input(node, "QuestID");
			SceneObject action = EditorParts.Dropdown(b, node, "Action");
			SceneObject stageID = EditorParts.Input(node, "StageID");
			// transitionColor is a preset colour handed to the quest node.
			return node.Set(C, "questID", questID).Set(C, "actionDropdown", action).Set(C, "stageID", stageID)
				.Set(C, "transitionColor", new Color(0.95f, 0.85f, 0.3f));
		}

		static SceneObject TechNode(SceneBuilder b)
		{
			const string C = T + "TechNode";
			SceneObject node = Node(b, b.Template("TechNode"), "TechNode", false);
			SceneObject techID = EditorParts.Input(node, "TechID");
			// The tech node gets its own preset transitionColor.
			return node.Set(C, "techID", techID).Set(C, "transitionColor", new Color(0.6f, 0.9f, 0.9f));
		}

		static SceneObject CodeNode(SceneBuilder b)
		{
			const string C = T + "CodeNode";
			SceneObject node = Node(b, b.Template("CodeNode"), "CodeNode", false);
			// Code edits are reported both at the end of editing and on every change.
			SceneObject code = EditorParts.Input(node, "Code", node, C, "OnEndEdit");
			code.Listen("TMP_InputField", "onValueChanged", node, C, "OnValueChanged");
			return node.Set(C, "codeInput", code);
		}

		/// <summary>A link between two nodes: the curve, the dot at its start, the arrow at its end and its delete button.</summary>
		static SceneObject Transition(SceneBuilder b)
		{
			const string C = T + "NodeTransition";
			// The transition template is built once and given to the manager as transitionPrefab.
			SceneObject transition = b.Template("NodeTransition", "RectTransform", C);
			// The curve is a UIMeshLine, while the dot and the arrow are separate Images.
			SceneObject line = transition.Child("Line", "UIMeshLine");
			SceneObject dot = transition.Child("Dot", "Image");
			SceneObject arrow = transition.Child("Arrow", "Image");
			SceneObject delete = EditorParts.Button(transition, "Delete", "X", transition, C, "Delete");
			return transition.Set(C, "meshLine", line).Set(C, "dot", dot).Set(C, "arrow", arrow).Set(C, "deleteButton", delete);
		}
	}
}
