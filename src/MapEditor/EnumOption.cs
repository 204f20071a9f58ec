/*
 * One clickable entry in an EnumInspector's option list. Init stores the owning inspector and the
 * enum name this entry stands for, and Select sends that name back to the owner to be applied.
 */
using RiseUtils;
using TMPro;
using UnityEngine;

namespace MapEditor
{
    public class EnumOption : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI text;

        private EnumInspector enumInspector;
        string option;
        public void Init(EnumInspector enumInspector, string option)
        {
            this.enumInspector = enumInspector;
            this.option = option;

            this.text.text = option;
        }

        public void Select()
        {
            // Init must have run first, since both the owner and the name are set there.
            this.enumInspector.SelectOption(option);
        }

        public string FieldName
        {
            get
            {
                // Every option reports the same fixed name, so GetActiveDrawer cannot tell options
                // apart by name.
                return "enumOption";
            }
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }
    }
}
