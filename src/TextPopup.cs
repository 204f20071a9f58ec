/*
 * A dropdown control whose option list is built from label and value pairs. Choosing an option
 * through SetOption shows it in the field and notifies optionsReference with id, while SetValue
 * reselects by value without notifying. When languageValues is set, the field shows the option's
 * value as a language code instead of its label. Open and Toogle show the list and start a watcher
 * that hides it on the next left mouse release. Close stops that watcher.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextPopup : OptionsItem
{
    public TextMeshProUGUI fieldText;
    public LanguageTextPro fieldLang;
    public Button fieldButton;
    public PopupOption prefab;
    public RectTransform optionsTransform;
    public RectTransform optionsContainer;
    public bool languageValues;
    /// <summary>
    /// Every spawned option is kept here so that SetValue can search them by value.
    /// </summary>
    private List<PopupOption> popupOptions = new List<PopupOption>();
    /// <summary>
    /// Stays null until SetOption or a matching SetValue runs, and GetValue reads it without a
    /// check.
    /// </summary>
    private PopupOption selected;
    public override void SetOptions(string[] options, string[] values)
    {
        // values must be at least as long as options. Calling this again appends more options
        // rather than replacing the earlier ones.
        for (int i = 0; i < options.Length; i++)
        {
            PopupOption option = Instantiate(prefab, optionsContainer, false);
            option.SetText(this, options[i], values[i]);
            popupOptions.Add(option);
        }
    }

    public void SetOption(PopupOption option)
    {
        selected = option;
        if (languageValues)
        {
            fieldLang.langCode = option.Value;
            fieldLang.SetText();
        }
        else
        {
            fieldText.text = option.text.text;
        }
        // The parent is told only after the field has been updated, so it sees the new display.
        optionsReference.ChangeValue(id);
    }

    public override string GetValue()
    {
        return selected.Value;
    }

    public override void SetValue(string text, string value)
    {
        // The loop does not stop at the first match, so with duplicate values the last match wins.
        // If no value matches, nothing changes and the list is left as it was.
        foreach (PopupOption option in popupOptions)
        {
            if (option.Value == value)
            {
                selected = option;
                if (languageValues)
                {
                    fieldLang.langCode = option.Value;
                    fieldLang.SetText();
                }
                else
                {
                    fieldText.text = text;
                }
                Close();
            }
        }
    }

    public override void Enable()
    {
        fieldButton.interactable = true;
    }

    public override void Disable()
    {
        fieldButton.interactable = false;
    }

    public void Open()
    {
        optionsTransform.gameObject.SetActive(true);
        StartCoroutine(CloseWithClick());
    }

    public void Close()
    {
        // Stops any pending CloseWithClick so that it cannot close the list again later.
        StopAllCoroutines();
        optionsTransform.gameObject.SetActive(false);
    }

    public void Toogle()
    {
        // Clearing first keeps at most one watcher running, and a new one starts only when the
        // list has just become visible.
        StopAllCoroutines();
        optionsTransform.gameObject.SetActive(!optionsTransform.gameObject.activeInHierarchy);
        if(optionsTransform.gameObject.activeInHierarchy)
        {
            StartCoroutine(CloseWithClick());
        }
    }

    IEnumerator CloseWithClick()
    {
        // Shifting the padding by one and restoring it a frame later marks the layout dirty twice,
        // so the newly shown list is recomputed.
        VerticalLayoutGroup group = optionsContainer.GetComponent<VerticalLayoutGroup>();
        var padding = group.padding;
        padding.left -= 1;
        group.padding = padding;
        // Skipping a frame keeps the mouse release of the click that opened the list from closing
        // it at once.
        yield return null;
        padding.left += 1;
        group.padding = padding;
        while(!Input.GetMouseButtonUp(0))
        {
            yield return null;
        }
        Close();
    }
}
