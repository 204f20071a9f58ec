/*
 * Inspector row that edits one int, float, double or string field or property of an object through
 * reflection. SetValue stores the target and member, sets the label and input type from T, and
 * shows the current value. ChangeValue parses the typed text, writes it back, resaves the
 * inspected world item or entity, fires the change callback and can redraw the whole Inspector. On
 * every read and write, the member is looked up again by name on the object's runtime type.
 */
using TMPro;
using UnityEngine;
using System.Reflection;
using System;

namespace MapEditor
{
    public class ValueInspector : MonoBehaviour ,IDrawer
    {
        public TextMeshProUGUI valueName;
        public TMP_InputField inputField;

        object obj;
        public MemberInfo memberInfo;
        Type type;

        Action onChangeAction;

        /// <summary>
        /// When true, ChangeValue rebuilds the whole Inspector after each change.
        /// </summary>
        bool redraw;

        /// <summary>
        /// The shorter overloads fill in a null callback and a false redraw flag, and all of them
        /// end in the four-argument version.
        /// </summary>
        public void SetValue<T>(object obj, MemberInfo memberInfo)
        {
            SetValue<T>(obj, memberInfo, null);
        }

        public void SetValue<T>(object obj, MemberInfo memberInfo, bool redraw)
        {
            SetValue<T>(obj, memberInfo, null, redraw);
        }

        public void SetValue<T> (object obj, MemberInfo memberInfo, Action onChangeAction)
        {
            SetValue<T>(obj, memberInfo, onChangeAction, false);
        }

        public void SetValue<T>(object obj, MemberInfo memberInfo, Action onChangeAction, bool redraw)
        {
            this.obj = obj;
            this.memberInfo = memberInfo;
   
            // T is kept because it later decides how ChangeValue parses, so it must match the
            // member's type. For any other T, contentType is left unchanged and ChangeValue writes
            // nothing.
            type = typeof(T);

            // The label is the member name converted by CamelToTitleCase.
            this.valueName.text = Utils.CamelToTitleCase(memberInfo.Name);

            if (type == typeof(int))
            {
                inputField.contentType = TMP_InputField.ContentType.IntegerNumber;
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                inputField.contentType = TMP_InputField.ContentType.Standard;
            }
            else if (type == typeof(string))
            {
                inputField.contentType = TMP_InputField.ContentType.Standard;
            }

            if (memberInfo.MemberType == MemberTypes.Field)
            {
                try
                {
                    // A failure here, for example because GetField(string) finds no public field
                    // by this name, is only logged and leaves the old text in place. A null value
                    // is shown as an empty field.
                    object value = obj.GetType().GetField(memberInfo.Name).GetValue(obj);
                    inputField.text = value != null ? value.ToString() : "";
                }
                catch (Exception e) 
                { 
                    Debug.Log(e);
                }
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
       
                // Property reads have no try/catch, so an exception here reaches the caller.
                object value = obj.GetType().GetProperty(memberInfo.Name).GetValue(obj, null);
                inputField.text = value != null ? value.ToString() : "";
            }

            this.onChangeAction = onChangeAction;
            this.redraw = redraw;
        }

        public void ChangeValue(string value)
        {
            if (type == typeof(int))
            {
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    // Unparsable text puts the member's current value back into the field instead
                    // of writing anything.
                    if (int.TryParse(value, out int n))
                    {
                        obj.GetType().GetField(memberInfo.Name).SetValue(obj, n);
                    }
                    else
                    {
                        inputField.text = obj.GetType().GetField(memberInfo.Name).GetValue(obj).ToString();
                    }
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    if (int.TryParse(value, out int n))
                    {
                        obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, n, null);
                    }
                    else
                    {
                        inputField.text = obj.GetType().GetProperty(memberInfo.Name).GetValue(obj, null).ToString();
                    }
                }
            }
            else if (type == typeof(float) || type == typeof(double) )
            {
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    // The current culture is tried first and then the invariant one, so "1.5" is
                    // accepted even in a culture that uses comma decimals. AllowDecimalPoint alone
                    // rejects signs and thousands separators, so "-2" fails both parses and the
                    // text reverts.
                    if (float.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out float n))
                    {
                        obj.GetType().GetField(memberInfo.Name).SetValue(obj, n);
                    }
                    else if (float.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out float n2))
                    {
                        obj.GetType().GetField(memberInfo.Name).SetValue(obj, n2);
                    }
                    else
                    {
                        inputField.text = obj.GetType().GetField(memberInfo.Name).GetValue(obj).ToString();
                    }
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    if (float.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out float n))
                    {
                        obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, n, null);
                    }
                    else if (float.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out float n2))
                    {
                        obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, n2, null);
                    }
                    else
                    {
                        inputField.text = obj.GetType().GetProperty(memberInfo.Name).GetValue(obj, null).ToString();
                    }
                }
            }
            else if (type == typeof(string))
            {
                if (memberInfo.MemberType == MemberTypes.Field)
                {
                    obj.GetType().GetField(memberInfo.Name).SetValue(obj, value);
                }
                else if (memberInfo.MemberType == MemberTypes.Property)
                {
                    obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, value, null);
                }
            }

            // This runs even when parsing failed. The inspected world item or entity is resaved
            // into the region map, so the stored map follows the edited value.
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
            // The callback fires after the resave.
            onChangeAction?.Invoke();

            if (redraw)
            {
                // Redraw comes last so the rebuilt Inspector shows the stored value.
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
