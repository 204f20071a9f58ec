/*
 * Binds a toggle to one bool field or property by reflection. SetBool reads the current value into
 * the toggle and remembers the target. Change writes a new value back, resaves the inspected world
 * item or entity in the map, then runs the optional callback and redraw. Clear returns the
 * instance to the inspector's pool.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class BoolInspector : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI boolName;
        public Toggle toogle;
        object obj;
        public MemberInfo memberInfo;
        Action onChangeAction;
        bool redraw;
        bool initializing;

        public void SetBool(object obj, MemberInfo memberInfo)
        {
            SetBool(obj, memberInfo, null, false);
        }

        public void SetBool(object obj, MemberInfo memberInfo, bool redraw)
        {
            SetBool(obj, memberInfo, null, redraw);
        }

        public void SetBool(object obj, MemberInfo memberInfo, Action onChangeAction)
        {
            SetBool(obj, memberInfo, onChangeAction, false);
        }

        public void SetBool(object obj, MemberInfo memberInfo, Action onChangeAction, bool redraw)
        {
            this.obj = obj;
            this.memberInfo = memberInfo;

            boolName.text = Utils.CamelToTitleCase(memberInfo.Name);

            // Stays false when the member is neither a field nor a property.
            bool value = false;

            if (memberInfo.MemberType == MemberTypes.Field)
            {
                value = (bool)obj.GetType().GetField(memberInfo.Name).GetValue(obj);
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                value = (bool)obj.GetType().GetProperty(memberInfo.Name).GetValue(obj, null);
            }

            // Setting isOn raises the toggle's value-changed event, and this flag makes Change
            // return early so the value just read is not written straight back.
            initializing = true;

            toogle.isOn = value;

            initializing = false;

            this.onChangeAction = onChangeAction;

            this.redraw = redraw;
        }

        public void Change(bool value)
        {
            if (initializing)
            {
                return;
            }

            if (memberInfo.MemberType == MemberTypes.Field)
            {
                obj.GetType().GetField(memberInfo.Name).SetValue(obj, value);
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, value, null);
            }

            // Resaving goes by the inspector's current object, not by obj; other kinds of object
            // are not resaved here.
            if (Inspector.Instance.CurrentObject is WorldItem)
            {
                var item = Inspector.Instance.CurrentObject as WorldItem;

                Region.Instance.map.ResaveItem(item, Region.Instance.GetPlanetPosition(item.chunk, item.x, item.y));
            }
            else if (Inspector.Instance.CurrentObject is EntityManager.Entity)
            {
                var entity = Inspector.Instance.CurrentObject as EntityManager.Entity;

                Region.Instance.map.ResaveEntity(entity.GetComponent<EntityManager.EntitySerializer>());
            }

            if (onChangeAction != null)
            {
                onChangeAction();
            }

            // A full redraw lets the inspector rebuild its fields from the new value, after the
            // callback has run.
            if (redraw)
            {
                Inspector.Instance.Draw();
            }
        }

        public string FieldName
        {
            get
            {
                return memberInfo.Name;
            }
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }
    }
}
