/*
 * Lets a node pick which actor speaks. A right-click lists every actor of the actors panel in a
 * context menu, and the chosen actor is shown by name and colour. The selector follows that
 * actor's NameChanged and ColorChanged events so later renames and recolours show up, and it
 * passes pointer events on to its node.
 */
using RiseUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RiseTalkEditor {
	public class ActorSelector : NodeDrag, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler {
		#region Public Fields
		public TextMeshProUGUI actorName;
		public Image[] backgrounds;
		public Color defaultColor = Color.white;
		public Actor actor;
		#endregion

		#region MonoBehaviour Messages
		protected void Start() {
			if (actor == null) {
				actorName.text = "[No Actor]";
				for (int i = 0; i < backgrounds.Length; i++) {
                    backgrounds[i].color = defaultColor;
                }
			}
		}

		protected void OnDestroy() {
			if (actor != null) {
				actor.NameChanged -= UpdateName;
				actor.ColorChanged -= UpdateColor;
			}
		}
		#endregion

		#region Public Methods
		public void OnPointerClick(PointerEventData eventData) {
			// A click that ended a drag does not also select the node.
			if (!dragging)
				node.Select();
		}

		public void OnPointerDown(PointerEventData eventData) {
            node.OnPointerDown(eventData);
		}

		public void OnPointerUp(PointerEventData eventData) {
			node.OnPointerUp(eventData);
			if (eventData.button == PointerEventData.InputButton.Right) {
				var actors = DialogueManager.Instance.actorsPanel.actors;
                if (actors.Count == 0)
                    return;
				RiseUtils.ContextMenu.Instance.Clear();
                foreach (var actor in actors) {
                    RiseUtils.ContextMenu.Instance.AddItem(actor.Name, SelectActor, actor, actor.Color);
                }
                RiseUtils.ContextMenu.Instance.Show();
            }
		}

        public void UpdateName(string name) {
            actorName.text = actor.Name;
        }

        public void UpdateColor(Color color) {
            for (int i = 0; i < backgrounds.Length; i++) {
                backgrounds[i].color = actor.Color;
            }
			// Black text on bright backgrounds and white text on dark ones keeps the name
			// readable.
			if (Utils.IsBright(actor.Color)) {
				actorName.color = Color.black;
			}
			else {
				actorName.color = Color.white;
			}
        }

        /// <summary>
        /// Unsubscribing from the previous actor first keeps its later edits from repainting this
        /// selector. The direct UpdateName and UpdateColor calls show the new actor without waiting
        /// for an event.
        /// </summary>
        public void SelectActor(object actObj) {
			if (actor != null) {
				actor.NameChanged -= UpdateName;
				actor.ColorChanged -= UpdateColor;
			}
            actor = actObj as Actor;
			actor.NameChanged += UpdateName;
			actor.ColorChanged += UpdateColor;
			UpdateName(actor.Name);
            UpdateColor(actor.Color);
        }
        #endregion
    }
}
