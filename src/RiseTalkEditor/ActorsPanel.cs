/*
 * Owns the list of actors. It creates them from a prefab under the content transform, finds them
 * by name, and destroys them one at a time or all at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RiseUtils;

namespace RiseTalkEditor {
	public class ActorsPanel : SidePanel {
        #region Public Fields
        public RectTransform content;
        public Actor actorPrefab;
		[ColorUsage(false, false)]
        public Color[] predefinedColors;
        public List<Actor> actors = new List<Actor>();
        #endregion

        #region Public Methods
        public void AddActorFromButton() {
			AddActor();
		}

		public Actor AddActor() {
			Actor actor = Instantiate(actorPrefab, content, false);
			// Colours cycle through predefinedColors, which must not be empty. With three colours,
			// the fourth actor (count 3) gets index 0 again.
			actor.Color = predefinedColors[actors.Count % predefinedColors.Length];
			actor.ActorsPanel = this;
			actors.Add(actor);
			return actor;
		}

        public Actor GetActor (string name) {
            foreach (Actor actor in actors) {
                // Returns the first match, or null when no actor has that name.
                if (actor.Name == name)
                    return actor;
            }
            return null;
        }

		public void Delete (Actor actor) {
            actors.Remove(actor);
			RiseUtilsManager.Instance.colorPicker.Close();
			Destroy(actor.gameObject);
		}

		public void Clear() {
			for (int i = 0; i < actors.Count; i++) {
				Destroy(actors[i].gameObject);
			}
			actors.Clear();
		}
        #endregion
    }
}
