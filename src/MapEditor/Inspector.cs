/*
 * Singleton panel that shows editable rows for the selected scene object. Setting CurrentObject
 * drops the old object and calls Draw. Draw empties the panel, brings its tab forward, and asks
 * the first IInspectable on the object or its children for a title and rows. That component calls
 * AddField, AddHeader and the other Add methods, which pick a drawer by member type. GetDrawer
 * reuses a pooled drawer of the requested type or clones the matching prefab. Every live drawer is
 * listed in objects, so Clear can return them all to the pool through their own Clear. A coroutine
 * clears the panel when the selected object is gone.
 */
using RiseUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MapEditor
{
    public class Inspector : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public Transform content;
        public MapEditorTab tab;
        public Button deleteButton;
        public SizeFitter contentSizeFitter;

        private MonoBehaviour currentObject;
        public MonoBehaviour CurrentObject
        {
            get { return this.currentObject; }
            // Assigning the object already shown does nothing, so reselecting it does not rebuild
            // the rows.
            set
            {
                if (value == currentObject)
                {
                    return;
                }

                // ClearObject also cancels the SelectItem selection. This happens before the new
                // object is stored.
                ClearObject();
                currentObject = value;

                Draw();
            }
        }

        [Header("Drawer Prefabs")]
        public ValueInspector valuePrefab;
        public BoolInspector boolPrefab;
        public Vector2Inspector vector2InspectorPrefab;
        public EnumInspector enumPrefab;
        public EnumOption enumOptionPrefab;
        public ColorInspector colorPrefab;
        public ChestInspector chestPrefab;
        public ChestSlot chestSlotPrefab;
        public SetInspector setPrefab;
        public ConditionInspector conditionPrefab;
        public ConditionViewer conditionViewerPrefab;
        public ActionInspector actionPrefab;
        public ActionViewer actionViewerPrefab;
        public Header headerPrefab;
        public VariablesInspector variablesPrefab;
        public VariableDataViewer variableViewerPrefab;

        /// <summary>
        /// Inactive drawers waiting for reuse, keyed by the type passed to ToPool. That type must
        /// be the same one GetDrawer is asked for.
        /// </summary>
        private Dictionary<Type, Queue<MonoBehaviour>> pool = new Dictionary<Type, Queue<MonoBehaviour>>();
        /// <summary>
        /// Drawers currently shown. Clear walks this list, and each drawer removes itself from it
        /// through ToPool.
        /// </summary>
        private List<IDrawer> objects = new List<IDrawer>();

        /// <summary>
        /// Also called by drawers after a change when they ask for a redraw, which rebuilds every
        /// row from scratch.
        /// </summary>
        public void Draw()
        {
            Clear();
            ForceFocus();

            if (currentObject != null)
            {
                // GetComponentInChildren also checks the object itself and returns only the first
                // match. If none is found, the panel stays empty with a blank title.
                var inspectables = currentObject.GetComponentInChildren<IInspectable>();

                if (inspectables != null)
                {
                    this.title.text = inspectables.Title;
                    inspectables.DrawInspector(this);
                }
            }

            // The size fitter is recalculated even when no rows were drawn, so the panel shrinks
            // to fit.
            this.contentSizeFitter.Recalculate();
        }

        /// <summary>
        /// Linear search that returns the first active drawer of type T with the given name, or
        /// null when there is none.
        /// </summary>
        public T GetActiveDrawer<T>(string fieldName) where T : IDrawer
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null && objects[i] is T && objects[i].FieldName == fieldName)
                {
                    return (T)objects[i];
                }
            }
            return default(T);
        }

        public void SetDeleteButton(UnityAction action)
        {
            // Listeners add up until Clear removes them all. Draw begins with Clear, so each
            // redraw starts with no listeners.
            deleteButton.onClick.AddListener(action);
            deleteButton.gameObject.SetActive(true);
        }

        public void AddHeader(string name)
        {
            this.GetDrawer<Header>(this.content).SetText(name);
        }

        /// <summary>
        /// The shorter overloads default to no change callback and no redraw.
        /// </summary>
        public void AddField(object obj, string fieldName)
        {
            this.AddField(obj, fieldName, null);
        }

        public void AddField(object obj, string fieldName, bool redraw)
        {
            this.AddField(obj, fieldName, null, redraw);
        }

        public void AddField(object obj, string fieldName, Action onChangeAction)
        {
            this.AddField(obj, fieldName, onChangeAction, false);
        }

        public void AddField(object obj, string fieldName, Action onChangeAction, bool redraw)
        {
            // GetMember returns an empty array when no public member has this name, so indexing 0
            // throws. When several members share the name, only the first is used.
            MemberInfo member = obj.GetType().GetMember(fieldName)[0];
            Type type = null;
            if (member.MemberType == MemberTypes.Field)
            {
                type = obj.GetType().GetField(fieldName).FieldType;
            }
            else if (member.MemberType == MemberTypes.Property)
            {
                type = obj.GetType().GetProperty(fieldName).PropertyType;
            }

            // Picks a drawer by exact type. Types not listed here get no row.
            if (type == typeof(string))
            {
                this.GetDrawer<ValueInspector>(this.content).SetValue<string>(obj, member, onChangeAction, redraw);
            }

            else if (type == typeof(float))
            {
                this.GetDrawer<ValueInspector>(this.content).SetValue<float>(obj, member, onChangeAction, redraw);
            }

            else if (type == typeof(int))
            {
                this.GetDrawer<ValueInspector>(this.content).SetValue<int>(obj, member, onChangeAction, redraw);
            }

            else if (type == typeof(bool))
            {
                this.GetDrawer<BoolInspector>(this.content).SetBool(obj, member, onChangeAction, redraw);
            }

            else if (type == typeof(Vector2))
            {
                this.GetDrawer<Vector2Inspector>(this.content).SetVector2(obj, member, onChangeAction, redraw);
            }

            else if (type.IsEnum)
            {
                EnumInspector drawer = this.GetDrawer<EnumInspector>(this.content);
                // SetEnum is generic and the enum type is known only at run time, so the method is
                // closed over it by reflection. Exceptions thrown inside arrive wrapped in a
                // TargetInvocationException.
                MethodInfo method = typeof(EnumInspector).GetMethod("SetEnum").MakeGenericMethod(type);
                method.Invoke(drawer, new object[] { obj, member, onChangeAction, redraw });
            }

            else if (type == typeof(Color))
            {
                this.GetDrawer<ColorInspector>(this.content).SetColor(obj, member, onChangeAction, redraw);
            }
        }

        public void AddContainer(WorldItem worldItem)
        {
            this.GetDrawer<ChestInspector>(this.content).Set(worldItem);
        }

        public void AddSet(object obj, string mainHandName, string secondHandName, string headName, string backName, string chestName, string pantsName, Action onChangeAction)
        {
            // Each slot name is looked up as a public field only; properties are not matched here.
            this.GetDrawer<SetInspector>(this.content).SetSet(obj,
                obj.GetType().GetField(mainHandName),
                obj.GetType().GetField(secondHandName),
                obj.GetType().GetField(headName),
                obj.GetType().GetField(backName),
                obj.GetType().GetField(chestName),
                obj.GetType().GetField(pantsName),
                onChangeAction);
        }

        public void AddConditions(string name, ConditionGroup condition, Action saveAction)
        {
            this.GetDrawer<ConditionInspector>(this.content).SetCondition(name, condition, saveAction);
        }

        public void AddActions(string name, EventActionGroup action, Action saveAction)
        {
            this.GetDrawer<ActionInspector>(this.content).SetAction(name, action, saveAction);
        }

        public void AddVariables(string name, List<VariableData> variables, Action saveAction)
        {
            this.GetDrawer<VariablesInspector>(this.content).SetVariables(name, variables, saveAction);
        }

        private void Start()
        {
            // Starts the half-second polling loop below for the whole life of the component.
            StartCoroutine(CheckCurrentObject());
        }

        private IEnumerator CheckCurrentObject()
        {
            while (true)
            {
                // A destroyed Unity object compares equal to null, so the panel clears within
                // about half a second after the inspected object is destroyed. While currentObject
                // stays null, Clear runs on every tick.
                yield return new WaitForSeconds(0.5f);
                if (currentObject == null)
                {
                    Clear();
                }
            }
        }

        public void Focus()
        {
            // Focus and ForceFocus differ only in the flag passed to the tab.
            this.tab.SelectInspector(false);
        }

        public void ForceFocus()
        {
            this.tab.SelectInspector(true);
        }

        public T GetDrawer<T>() where T : class
        {
            return this.GetDrawer<T>(this.content);
        }

        public T GetDrawer<T>(Transform parent) where T : class
        {
            // Reuses a pooled drawer when one exists. This path registers the drawer in objects
            // itself, while new drawers are registered inside Instantiate.
            if (pool.TryGetValue(typeof(T), out Queue<MonoBehaviour> queue) && queue.Count > 0)
            {
                MonoBehaviour inspectable = queue.Dequeue();
                objects.Add(inspectable as IDrawer);
                inspectable.transform.SetParent(parent);
                // Moving the drawer to the last sibling makes rows appear in the order the Add
                // calls were made.
                inspectable.transform.SetAsLastSibling();
                inspectable.gameObject.SetActive(true);
                return inspectable as T;
            }
            else
            {
                // T must match one of the prefab types listed in Instantiate, otherwise
                // Instantiate returns null.
                T drawer = Instantiate<T>(parent);
                (drawer as MonoBehaviour).transform.SetAsLastSibling();
                return drawer;
            }
        }

        public void ClearObject()
        {
            // Forgets the object without clearing the rows. The setter's Draw or the polling
            // coroutine does that.
            currentObject = null;
            SelectItem.Instance.Cancel();
        }

        public void Clear()
        {
            deleteButton.gameObject.SetActive(false);
            deleteButton.onClick.RemoveAllListeners();

            title.text = "";

            if (objects.Count > 0)
            {
                // Walks backwards because each drawer's Clear calls ToPool, which removes it from
                // objects. A forward loop would skip entries.
                for (int i = objects.Count - 1; i >= 0; i--)
                {
                    objects[i].Clear();
                }
            }
        }

        public void ToPool<T>(T obj)
        {
            // Callers pass this, so T is the drawer's concrete class, which is the key GetDrawer
            // looks up.
            MonoBehaviour mono = obj as MonoBehaviour;
            mono.gameObject.SetActive(false);
            // Detaching the drawer from the content stops pooled drawers from taking part in the
            // layout.
            mono.transform.SetParent(null);

            // Removing a drawer that is not in the list does nothing.
            objects.Remove(obj as IDrawer);

            if (pool.TryGetValue(typeof(T), out Queue<MonoBehaviour> queue))
            {
                queue.Enqueue(mono);
            }
            else
            {
                queue = new Queue<MonoBehaviour>();
                queue.Enqueue(mono);
                pool.Add(typeof(T), queue);
            }
        }

        private T Instantiate<T>(Transform parent) where T : class
        {
            Type type = typeof(T);

            // Compares the requested type with each prefab's runtime type. The first match is
            // cloned under parent without keeping world position, then registered as active.
            if (type == this.valuePrefab.GetType())
            {
                ValueInspector valueInspector = GameObject.Instantiate(this.valuePrefab, parent, false);
                this.objects.Add(valueInspector);
                return valueInspector as T;
            }

            if (type == this.boolPrefab.GetType())
            {
                BoolInspector boolInspector = GameObject.Instantiate(this.boolPrefab, parent, false);
                this.objects.Add(boolInspector);
                return boolInspector as T;
            }

            if (type == this.vector2InspectorPrefab.GetType())
            {
                Vector2Inspector vector2Inspector = GameObject.Instantiate(this.vector2InspectorPrefab, parent, false);
                this.objects.Add(vector2Inspector);
                return vector2Inspector as T;
            }

            if (type == this.enumPrefab.GetType())
            {
                EnumInspector enumInspector = GameObject.Instantiate(this.enumPrefab, parent, false);
                this.objects.Add(enumInspector);
                return enumInspector as T;
            }

            if (type == this.enumOptionPrefab.GetType())
            {
                EnumOption enumOption = GameObject.Instantiate(this.enumOptionPrefab, parent, false);
                this.objects.Add(enumOption);
                return enumOption as T;
            }

            if (type == this.colorPrefab.GetType())
            {
                ColorInspector colorInspector = GameObject.Instantiate(this.colorPrefab, parent, false);
                this.objects.Add(colorInspector);
                return colorInspector as T;
            }

            if (type == this.chestPrefab.GetType())
            {
                ChestInspector chestInspector = GameObject.Instantiate(this.chestPrefab, parent, false);
                this.objects.Add(chestInspector);
                return chestInspector as T;
            }

            if (type == this.chestSlotPrefab.GetType())
            {
                ChestSlot chestSlot = GameObject.Instantiate(this.chestSlotPrefab, parent, false);
                this.objects.Add(chestSlot);
                return chestSlot as T;
            }

            if (type == this.setPrefab.GetType())
            {
                SetInspector setInspector = GameObject.Instantiate(this.setPrefab, parent, false);
                this.objects.Add(setInspector);
                return setInspector as T;
            }

            if (type == this.conditionPrefab.GetType())
            {
                ConditionInspector conditionInspector = GameObject.Instantiate(this.conditionPrefab, parent, false);
                this.objects.Add(conditionInspector);
                return conditionInspector as T;
            }

            if (type == this.conditionViewerPrefab.GetType())
            {
                ConditionViewer conditionViewer = GameObject.Instantiate(this.conditionViewerPrefab, parent, false);
                this.objects.Add(conditionViewer);
                return conditionViewer as T;
            }

            if (type == this.actionPrefab.GetType())
            {
                ActionInspector actionInspector = GameObject.Instantiate(this.actionPrefab, parent, false);
                this.objects.Add(actionInspector);
                return actionInspector as T;
            }

            if (type == this.actionViewerPrefab.GetType())
            {
                ActionViewer actionViewer = GameObject.Instantiate(this.actionViewerPrefab, parent, false);
                this.objects.Add(actionViewer);
                return actionViewer as T;
            }

            if (type == this.headerPrefab.GetType())
            {
                Header header = GameObject.Instantiate(this.headerPrefab, parent, false);
                this.objects.Add(header);
                return header as T;
            }

            if (type == this.variablesPrefab.GetType())
            {
                VariablesInspector variables = GameObject.Instantiate(this.variablesPrefab, parent, false);
                this.objects.Add(variables);
                return variables as T;
            }

            if (type == this.variableViewerPrefab.GetType())
            {
                VariableDataViewer viewer = GameObject.Instantiate(this.variableViewerPrefab, parent, false);
                this.objects.Add(viewer);
                return viewer as T;
            }

            // No prefab matches T, so null is returned.
            return default(T);
        }

        private static Inspector instance;
        public static Inspector Instance
        {
            get { return Inspector.instance; }
        }

        private void Awake()
        {
            // The last Inspector to wake becomes the instance. Instance is null before any Awake
            // has run.
            Inspector.instance = this;
        }
    }
}
