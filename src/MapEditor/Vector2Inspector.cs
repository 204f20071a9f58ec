using TMPro;
using UnityEngine;
using System.Reflection;
using System;

namespace MapEditor
{
    /// <summary>
    /// Drawer editing one Vector2 field or property of an object by reflection, with one text
    /// input per axis.
    /// </summary>
    public class Vector2Inspector : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI valueName;
        public TMP_InputField xInputField;
        public TMP_InputField yInputField;

        object obj;
        public MemberInfo memberInfo;

        Action onChangeAction;

        bool redraw;
        bool initializing;

        private void Awake()
        {
            // Text set from code (the C/V wheel) fires onValueChanged too, so it is written back
            // the same way as typed text.
            xInputField.onValueChanged.AddListener(Change);
            yInputField.onValueChanged.AddListener(Change);
        }

        public void SetVector2(object obj, MemberInfo memberInfo, Action onChangeAction, bool redraw)
        {
            this.obj = obj;
            this.memberInfo = memberInfo;

            this.valueName.text = Utils.CamelToTitleCase(memberInfo.Name);

            Vector2 value = Vector2.zero;
            if (memberInfo.MemberType == MemberTypes.Field)
            {
                value = (Vector2)obj.GetType().GetField(memberInfo.Name).GetValue(obj);
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                value = (Vector2)obj.GetType().GetProperty(memberInfo.Name).GetValue(obj, null);
            }

            // Setting the texts fires the change events; the flag keeps them from writing back.
            initializing = true;
            xInputField.text = value.x.ToString();
            yInputField.text = value.y.ToString();
            initializing = false;

            this.onChangeAction = onChangeAction;
            this.redraw = redraw;
        }

        /// <summary>
        /// Current culture is tried first, then invariant, as ValueInspector does. Text that
        /// doesn't parse leaves the member unchanged.
        /// </summary>
        static bool Parse(string text, out float value)
        {
            return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.CurrentCulture, out value)
                || float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value);
        }

        public void Change(string text)
        {
            if (initializing || obj == null)
            {
                return;
            }

            if (!Parse(xInputField.text, out float x) || !Parse(yInputField.text, out float y))
            {
                return;
            }

            Vector2 value = new Vector2(x, y);
            if (memberInfo.MemberType == MemberTypes.Field)
            {
                obj.GetType().GetField(memberInfo.Name).SetValue(obj, value);
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, value, null);
            }

            if (Inspector.Instance.CurrentObject is WorldItem)
            {
                WorldItem worldItem = Inspector.Instance.CurrentObject as WorldItem;
                Region.Instance.map.ResaveItem(worldItem, Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y));
            }
            else if (Inspector.Instance.CurrentObject is EntityManager.Entity)
            {
                EntityManager.Entity entity = Inspector.Instance.CurrentObject as EntityManager.Entity;
                Region.Instance.map.ResaveEntity(entity.GetComponent<EntityManager.EntitySerializer>());
            }
            onChangeAction?.Invoke();

            // Redraw rebuilds the whole inspector, which can recycle this drawer, so it runs last.
            if (redraw)
            {
                Inspector.Instance.Draw();
            }
        }

        public string FieldName => memberInfo.Name;

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }
    }
}
