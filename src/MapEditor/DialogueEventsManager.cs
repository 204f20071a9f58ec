/*
 * Singleton list of dialogue event viewers placed under content. addEventContainer is kept as the
 * last child of content. GetEvents reads the events back from the hierarchy order, while the
 * viewers list is used only to remove and destroy them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor
{
    public class DialogueEventsManager : MonoBehaviour
    {
        private static DialogueEventsManager instance;
        public DialogueEventViewer viewerPrefab;
        public RectTransform content;
        public RectTransform addEventContainer;
        /// <summary>
        /// Tracked so Clear can destroy every viewer; RemoveEvent drops an entry without destroying
        /// it.
        /// </summary>
        private List<DialogueEventViewer> viewers = new List<DialogueEventViewer>();

        public void AddEvent()
        {
            DialogueEventViewer viewer = Instantiate(viewerPrefab, content, false);
            viewer.action = new EventActionGroup();
            // Keeps the add container last, which GetEvents depends on when it skips the final
            // child.
            addEventContainer.SetAsLastSibling();
            viewers.Add(viewer);
        }

        public EventActionGroup[] GetEvents()
        {
            // All children except the last one are read as events. Example: 3 event viewers plus
            // the add container give 4 children, so 3 events are read.
            EventActionGroup[] dialogueEvents = new EventActionGroup[content.childCount - 1];
            for (int i = 0; i < dialogueEvents.Length; i++)
            {
                DialogueEventViewer viewer = content.GetChild(i).GetComponent<DialogueEventViewer>();
                dialogueEvents[i] = viewer.action;
            }
            return dialogueEvents;
        }

        public void SetEvents(EventActionGroup[] events)
        {
            for (int i = 0; i < events.Length; i++)
            {
                DialogueEventViewer viewer = Instantiate(viewerPrefab, content, false);
                // Loaded events get no save callback, and each one starts collapsed.
                viewer.SetAction(events[i].name, events[i], null);
                viewers.Add(viewer);
                viewer.SetContentOpen(false);
            }
            addEventContainer.SetAsLastSibling();
        }

        public void RemoveEvent(DialogueEventViewer viewer)
        {
            viewers.Remove(viewer);
        }

        public void Clear()
        {
            // Destroy takes effect at the end of the frame, so the destroyed viewers still count
            // as children of content until then.
            for (int i = 0; i < viewers.Count; i++) Destroy(viewers[i].gameObject);
            viewers.Clear();
        }

        public static DialogueEventsManager Instance => instance;

        /// <summary>
        /// Instance is null until Awake runs; if several managers exist, the last one to wake
        /// replaces the others.
        /// </summary>
        private void Awake()
        {
            instance = this;
        }
    }
}
