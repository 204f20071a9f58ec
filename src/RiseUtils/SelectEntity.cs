/*
 * Provides a searchable picker listing every entity in the entity database. A caller passes itself
 * to Open. When a row is picked, Select hands the entity back to that caller and hides the picker.
 * The picker hides itself in Awake, so Start runs and builds the rows on the first Open.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RiseUtils
{
    public class SelectEntity : MonoBehaviour
    {
        public TMP_InputField searchInput;
        public RectTransform content;
        public EntityPickSelect entityPickPrefab;

        private List<EntityPickSelect> entities = new List<EntityPickSelect>();

        private IEntitySelectCaller caller;

        private void Start()
        {
            // The database values are copied into a list so they can be sorted.
            List<EntityManager.EntityData> sList = new List<EntityManager.EntityData>();
            foreach (EntityManager.EntityData e in EntityManager.EntityDatabase.Instance.entities.Values)
            {
                sList.Add(e);
            }

            // Sorts by runtime type name, which groups entities of the same class. The order
            // within one class is not fixed by this sort.
            sList.Sort((a, b) =>
            {
                return a.GetType().Name.CompareTo(b.GetType().Name);
            });


            foreach (EntityManager.EntityData e in sList)
            {
                EntityPickSelect i = Instantiate(entityPickPrefab, content, false);
                i.SetEntity(e);
                entities.Add(i);
            }
        }

        public void Search()
        {
            for (int i = 0; i < entities.Count; i++)
            {
                // A blank or whitespace-only query shows every row. Otherwise a row stays visible
                // when its localized name, looked up as "entity." + entityName, contains the
                // untrimmed query in any letter case.
                if (searchInput.text.Trim() == "" || LanguageManager.Instance.GetString("entity." + entities[i].Entity.entityName).ContainsIgnoreCase(searchInput.text))
                {
                    entities[i].gameObject.SetActive(true);
                }
                else
                {
                    entities[i].gameObject.SetActive(false);
                }
            }
        }

        public void Open(IEntitySelectCaller caller)
        {
            this.caller = caller;
            searchInput.text = "";
            gameObject.SetActive(true);
            searchInput.ActivateInputField();
        }

        /// <summary>
        /// Calls back the caller given to the last Open, then hides the picker.
        /// </summary>
        public void Select(EntityManager.EntityData entity)
        {
            caller.Select(entity);
            Cancel();
        }

        public void Cancel()
        {
            gameObject.SetActive(false);
        }

        #region Singleton

        private static SelectEntity instance;
        public static SelectEntity Instance => instance;

        /// <summary>
        /// Hiding in Awake defers Start, and with it building the list, until the picker is first
        /// shown.
        /// </summary>
        void Awake()
        {
            instance = this;
            Cancel();
        }

        #endregion
    }
}
