/*
 * A text field with an options panel that Open, Close and Toogle show or hide. Picking a text
 * shows its localized string and hides the panel.
 */
using UnityEngine;
using UnityEngine.Events;
using TMPro;

public class ActionPopup : MonoBehaviour
{
    public string initialValue;
    public TextMeshProUGUI fieldText;
    public RectTransform options;
    public UnityEvent onChange;

    void Start()
    {
        SetText(initialValue);
    }
    public void SetText(string text)
    {
        // onChange fires before the text updates, and Start triggers it once.
        onChange.Invoke();
        fieldText.text = LanguageManager.Instance.GetString(text);
        Close();
    }

    public void Open()
    {
        options.gameObject.SetActive(true);
    }

    public void Close()
    {
        options.gameObject.SetActive(false);
    }

    public void Toogle()
    {
        options.gameObject.SetActive(!options.gameObject.activeInHierarchy);
    }


}
