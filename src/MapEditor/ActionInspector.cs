/*
 * Edits the list of actions in an EventActionGroup through one ActionViewer per action, taken from
 * Inspector.Instance and parented under actionsContent. SetAction fills the viewers and keeps a
 * save callback. AddAction adds one viewer and calls Save, which waits a frame, rebuilds
 * action.actions from the children's order and then runs the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor {
    public class ActionInspector : MonoBehaviour, IDrawer {
        public TextMeshProUGUI title;
        public RectTransform content;
        public RectTransform actionsContent;
        public RectTransform foldArrow;
        public EventActionGroup action;
        protected Action saveAction;

        /// <summary>
        /// saveAction is kept for DoSave, which calls it only when it is not null.
        /// </summary>
        public virtual void SetAction(string name, EventActionGroup action, Action saveAction) {
            this.action = action;
            this.saveAction = saveAction;
            title.text = name;
            for(int i = 0; i < action.actions.Length; i++) {
                ActionViewer actionViewer = Inspector.Instance.GetDrawer<ActionViewer>(actionsContent);
                actionViewer.actionInspector = this;
                actionViewer.Action = action.actions[i];
            }
        }

        public void Save() {
            StartCoroutine(DoSave());
        }

        public IEnumerator DoSave() {
            // Waits one frame before reading the hierarchy, so changes made to actionsContent's
            // children this frame are in place before they are counted.
            yield return null;
            int count = actionsContent.childCount;
            // Child 0 of actionsContent is not read as an action. For example, with children [c0,
            // A, B] count is 3, and the array gets A at index 0 and B at index 1.
            action.actions = new EventAction[count - 1];
            for(int i = 1; i < count; i++) {
                ActionViewer actionViewer = actionsContent.GetChild(i).GetComponent<ActionViewer>();
                action.actions[i - 1] = actionViewer.Action;
            }
            if(saveAction != null)
                saveAction();
        }

        public virtual void AddAction() {
            ActionViewer actionViewer = Inspector.Instance.GetDrawer<ActionViewer>(actionsContent);
            actionViewer.actionInspector = this;
            // c includes the viewer just added. When c <= 2 there is no earlier viewer, so the
            // type defaults to "Exit"; otherwise the type is copied from the child at c - 2, so c
            // = 4 copies child 2.
            int c = actionsContent.childCount;
            if(c <= 2)
                actionViewer.ChangeType("Exit");
            else
                actionViewer.ChangeType(actionsContent.GetChild(c - 2).GetComponent<ActionViewer>().Action.actionType.ToString());
            Save();
        }

        public void Clear() {
            Inspector.Instance.ToPool(this);
        }

        public string FieldName { get { return "Actions"; } }

        /// <summary>
        /// Flips the content's active state, then turns the arrow to 180 degrees when the content
        /// is open and to 0 when it is closed.
        /// </summary>
        public void ToogleContent() {
            content.gameObject.SetActive(!content.gameObject.activeInHierarchy);
            if(content.gameObject.activeInHierarchy)
                foldArrow.eulerAngles = new Vector3(0, 0, 180);
            else
                foldArrow.eulerAngles = Vector3.zero;
        }

        public void SetContentOpen(bool value) {
            content.gameObject.SetActive(value);
            if(value)
                foldArrow.eulerAngles = new Vector3(0, 0, 180);
            else
                foldArrow.eulerAngles = Vector3.zero;
        }
    }
}
