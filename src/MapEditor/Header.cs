/*
 * Inspector drawer that shows a section title. It reports its own text as its field name and
 * returns to the Inspector's pool when cleared.
 */
using RiseUtils;
using TMPro;
using UnityEngine;

namespace MapEditor
{
    public class Header : MonoBehaviour, IDrawer
    {
        public TextMeshProUGUI text;

        public void SetText(string text)
        {
            this.text.text = text;
        }

        public string FieldName
        {
            get
            {
                // The title text doubles as the name, so GetActiveDrawer finds a header by its
                // text.
                return text.text;
            }
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }
    }
}
