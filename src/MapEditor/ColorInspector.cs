/*
 * Binds a color button to one Color field or property by reflection. SetColor reads the current
 * value into the button and subscribes ChangeColor to its ColorChanged event. ChangeColor writes
 * the button's color back, resaves the inspected world item or entity, then runs the optional
 * callback and redraw.
 */
using RiseUtils;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    /// <summary>
    /// Used to automatically assign a color field or property from an object
    /// </summary>
    public class ColorInspector : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI valueName;
        public ColorButton colorButton;
        object obj;
        public MemberInfo memberInfo;
        Type type;
        Action onChangeAction;
        bool redraw;

        public void SetColor(object obj, MemberInfo memberInfo)
        {
            SetColor(obj, memberInfo, null, false);
        }

        public void SetColor(object obj, MemberInfo memberInfo, bool redraw)
        {
            SetColor(obj, memberInfo, null, redraw);
        }

        public void SetColor(object obj, MemberInfo memberInfo, Action action)
        {
            SetColor(obj, memberInfo, action, false);
        }

        public void SetColor(object obj, MemberInfo memberInfo, Action onChangeAction, bool redraw)
        {
            this.obj = obj;
            this.memberInfo = memberInfo;

            valueName.text = Utils.CamelToTitleCase(memberInfo.Name);

            // When the member is neither a field nor a property, the button keeps whatever color
            // it already had.
            if (memberInfo.MemberType == MemberTypes.Field)
            {
                var info = obj.GetType().GetField(memberInfo.Name);

                // The color is set before ChangeColor is subscribed below, so this assignment
                // cannot trigger a write-back through this inspector's subscription.
                colorButton.Color = (Color)info.GetValue(obj);
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                var info = obj.GetType().GetProperty(memberInfo.Name);

                colorButton.Color = (Color)info.GetValue(obj, null);
            }

            colorButton.ColorChanged += ChangeColor;

            this.onChangeAction = onChangeAction;

            this.redraw = redraw;
        }

        public void ChangeColor()
        {
            if (memberInfo.MemberType == MemberTypes.Field)
            {
                var info = obj.GetType().GetField(memberInfo.Name);

                info.SetValue(obj, colorButton.Color);
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                var info = obj.GetType().GetProperty(memberInfo.Name);

                info.SetValue(obj, colorButton.Color, null);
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

            // The redraw comes after the callback, so rebuilt fields show its effects.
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
            // Each SetColor adds a subscription, so without this a reused instance would react
            // twice and still write to its old target.
            colorButton.ColorChanged -= ChangeColor;

            Inspector.Instance.ToPool(this);
        }
    }
}
