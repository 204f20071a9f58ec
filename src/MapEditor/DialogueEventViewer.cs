/*
 * Edits one named dialogue event as an ActionInspector. SetAction builds one ActionViewer row per
 * action in the EventActionGroup, and each row subscribes its Delete to BeforeDestroy. Delete then
 * unregisters the event from DialogueEventsManager, deletes the subscribed rows and destroys this
 * object, in that order.
 */
using System;
using TMPro;
using UnityEngine;

namespace MapEditor
{
    public class DialogueEventViewer : ActionInspector
    {
        public TMP_InputField eventName;

        /// <summary>
        /// Raised only by Delete; every ActionViewer row created here subscribes its own Delete to
        /// it.
        /// </summary>
        public event EmptyDelegate BeforeDestroy;
        public delegate void EmptyDelegate();

        /// <summary>
        /// Keeps the header title and the stored event name the same; no save is requested.
        /// </summary>
        public void ChangeEventName(string text)
        {
            title.text = text;
            action.name = text;
        }

        public void Delete()
        {
            DialogueEventsManager.Instance.RemoveEvent(this);
            BeforeDestroy?.Invoke();
            Destroy(gameObject);
        }

        public override void SetAction(string name, EventActionGroup action, Action saveAction)
        {
            this.action = action;
            this.saveAction = saveAction;
            // A null name shows as an empty title and an empty name field.
            title.text = name == null? "" : name;
            eventName.text = name == null? "" : name;
            for (int i = 0; i < action.actions.Length; i++)
            {
                ActionViewer viewer = Inspector.Instance.GetDrawer<ActionViewer>(actionsContent);
                viewer.actionInspector = this;
                BeforeDestroy += viewer.Delete;
                viewer.Action = action.actions[i];
                viewer.InDialogueEvent = true;
            }
        }

        public override void AddAction()
        {
            ActionViewer viewer = Inspector.Instance.GetDrawer<ActionViewer>(actionsContent);
            viewer.actionInspector = this;
            viewer.InDialogueEvent = true;
            BeforeDestroy += viewer.Delete;
            int childCount = actionsContent.childCount;
            // With two or fewer children under actionsContent, the new row starts as "Exit".
            // Otherwise it copies the action type of the child at childCount - 2; for example,
            // with 5 children it copies the type at index 3.
            if (childCount <= 2) viewer.ChangeType("Exit");
            else viewer.ChangeType(actionsContent.GetChild(childCount - 2).GetComponent<ActionViewer>().Action.actionType.ToString());
            Save();
        }
    }
}
