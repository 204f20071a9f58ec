// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_TextInfo and TMP_SelectionCaret: plain text holders
// (nothing is drawn); textInfo counts the characters left once rich-text tags are parsed out.
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        private static readonly Regex s_Tag = new Regex("<[^<>]+>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        private readonly TMP_TextInfo m_textInfo = new TMP_TextInfo();

        public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }

        public void SetText(string sourceText) { text = sourceText; }

        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

        public TMP_TextInfo textInfo
        {
            get
            {
                ForceMeshUpdate();
                return m_textInfo;
            }
        }

        /// <summary>Parses the text as the mesh generation would: rich-text tags are not characters.</summary>
        public void ForceMeshUpdate()
        {
            m_textInfo.characterCount = s_Tag.Replace(m_text ?? string.Empty, string.Empty).Length;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_SelectionCaret : MaskableGraphic { }
}
