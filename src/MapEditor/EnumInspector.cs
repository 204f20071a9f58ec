/*
 * Inspector row for an enum-typed field or property of some object. SetEnum reads the member's
 * current value by reflection, shows it, and requests one pooled EnumOption per enum name under
 * optionsArea. Clicking an option calls SelectOption, which writes the parsed value back,
 * collapses the list, and resaves the inspected world item or entity. It then runs the optional
 * change callback and, if asked, a full inspector redraw.
 */
using RiseUtils;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;

namespace MapEditor
{
    public class EnumInspector : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI enumName;
        public TextMeshProUGUI selectedText;
        public RectTransform optionsArea;

        private object obj;
        private MemberInfo memberInfo;
        private Type type;
        private Action onChangeAction;
        private bool redraw;

        /// <summary>
        /// T is the enum type. Inspector.AddField reaches this through MakeGenericMethod, because
        /// the type is only known at run time.
        /// </summary>
        public void SetEnum<T>(object obj, MemberInfo memberInfo, Action onChangeAction, bool redraw)
        {
            this.obj = obj;
            this.memberInfo = memberInfo;
            this.type = typeof(T);

            this.enumName.text = Utils.CamelToTitleCase(memberInfo.Name);

            string option = null;

            // Only fields and properties are read. For any other member kind, option stays null
            // and the selected label gets null.
            if (memberInfo.MemberType == MemberTypes.Field)
            {
                // The enum's ToString yields its name, the same form Enum.GetNames returns, so
                // every option string can be parsed back later.
                option = obj.GetType().GetField(memberInfo.Name).GetValue(obj).ToString();
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                option = obj.GetType().GetProperty(memberInfo.Name).GetValue(obj, null).ToString();
            }

            this.selectedText.text = option;

            string[] names = Enum.GetNames(typeof(T));
            for (int i = 0; i < names.Length; i++)
            {
                // Options are added in declaration order. Each comes from the Inspector's pool and
                // is tracked there, so it is cleared with the other drawers.
                Inspector.Instance.GetDrawer<EnumOption>(this.optionsArea).Init(this, names[i]);
            }

            this.onChangeAction = onChangeAction;
            this.redraw = redraw;
        }

        public void SelectOption(string option)
        {
            selectedText.text = option;

            if (memberInfo.MemberType == MemberTypes.Field)
            {
                // Enum.Parse turns the option name back into a value of the stored type. The name
                // comes from Enum.GetNames, so it matches exactly.
                obj.GetType().GetField(memberInfo.Name).SetValue(obj, Enum.Parse(type, option));
            }
            else if (memberInfo.MemberType == MemberTypes.Property)
            {
                obj.GetType().GetProperty(memberInfo.Name).SetValue(obj, Enum.Parse(type, option), null);
            }

            // Collapses the option list as soon as a choice is made.
            this.Contract();

            //force save item on inspector
            if (Inspector.Instance.CurrentObject is WorldItem)
            {
                WorldItem worldItem = Inspector.Instance.CurrentObject as WorldItem;
                // The item is resaved at the planet position computed from its chunk and local x,
                // y, so the new enum value is written into the map data.
                Region.Instance.map.ResaveItem(worldItem, Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y));
            }
            else if (Inspector.Instance.CurrentObject is EntityManager.Entity)
            {
                EntityManager.Entity entity = Inspector.Instance.CurrentObject as EntityManager.Entity;
                // Entities are resaved through their EntitySerializer component.
                Region.Instance.map.ResaveEntity(entity.GetComponent<EntityManager.EntitySerializer>());
            }

            if (onChangeAction != null)
            {
                onChangeAction();
            }

            // A redraw clears and rebuilds every drawer, including this one, so it runs last.
            if (redraw)
            {
                Inspector.Instance.Draw();
            }
        }

        public void Expand()
        {
            optionsArea.gameObject.SetActive(true);
        }

        public void Contract()
        {
            optionsArea.gameObject.SetActive(false);
        }

        public void Toogle()
        {
            // activeInHierarchy also reads false when a parent is inactive, and in that case the
            // toggle sets the area active.
            optionsArea.gameObject.SetActive(!this.optionsArea.gameObject.activeInHierarchy);
        }

        public string FieldName
        {
            get
            {
                return this.memberInfo.Name;
            }
        }

        /// <summary>
        /// Returns only this row to the pool. Its EnumOption rows are separate entries in the
        /// Inspector and are cleared on their own.
        /// </summary>
        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

    }
}
