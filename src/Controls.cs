/*
 * Key bindings screen. Start collects a KeyEntry from each direct child of content, gives it a
 * back-reference and refreshes all entries whenever cInput reports a key change or the controls
 * are reset. Show and Hide use the same short Animator timer as the other menus. FilterKeyName and
 * FilterKey turn internal names into display text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Controls : MonoBehaviour
{
    public Animator anim;

    public Transform content;

    public ScrollRect scrollRect;

    List<KeyEntry> keyEntries;

    IEnumerator animTimer;

    private const string l_MenuIntro = "MenuIntro";
    private const string l_MenuOut = "MenuOut";

    void Start()
    {
        keyEntries = new List<KeyEntry>();

        for (int i = 0; i < content.childCount; i++)
        {
            // Each direct child of content must carry a KeyEntry, since the result is used without
            // a check.
            var keyEntry = content.GetChild(i).GetComponent<KeyEntry>();
            keyEntry.controls = this;
            keyEntries.Add(keyEntry);
        }

        cInput.OnKeyChanged += UpdateAllKeys;

        AnimTimer(.01f);
    }

    /// <summary>
    /// The event is reached through the type rather than an instance, so the handler is removed
    /// here to stop calls into a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        cInput.OnKeyChanged -= UpdateAllKeys;
    }

    public void Show()
    {
        anim.Play(l_MenuIntro);
        StartCoroutine(ResetScrollbar());
        AnimTimer(0.3f);
    }

    /// <summary>
    /// Waits briefly before jumping to the top; a vertical scrollbar value of 1 is the top.
    /// </summary>
    IEnumerator ResetScrollbar()
    {
        yield return new WaitForSeconds(0.05f);
        scrollRect.verticalScrollbar.value = 1f;
    }

    public void Hide()
    {
        anim.Play(l_MenuOut);
        AnimTimer(.3f);
    }

    void AnimTimer(float time)
    {
        anim.enabled = true;
        if (animTimer != null)
        {
            StopCoroutine(animTimer);
        }
        animTimer = DoAnimTimer(time);
        StartCoroutine(animTimer);
    }

    IEnumerator DoAnimTimer(float time)
    {
        yield return new WaitForSeconds(time);
        anim.enabled = false;
    }

    public void ResetControls()
    {
        cInput.ResetInputs();
        UpdateAllKeys();
    }

    public void UpdateAllKeys()
    {
        foreach (var keyEntry in keyEntries)
        {
            keyEntry.UpdateKey();
        }
    }

    /// <summary>
    /// "Hotbar3" becomes the localized "ui.Hotbar" text plus " 3", because Substring(6) drops the
    /// "Hotbar" prefix. Other names are looked up as "ui." plus the name.
    /// </summary>
    public string FilterKeyName(string keyName)
    {
        if (keyName.StartsWith("Hotbar"))
        {
            return  LanguageManager.Instance.GetString("ui.Hotbar") + " " + keyName.Substring(6);
        }
        else
        {
            return LanguageManager.Instance.GetString("ui." + keyName);
        }
    }

    /// <summary>
    /// "Alpha1" becomes "1", while Space, None and ToggleItemIcon are localized. Any other key name
    /// is returned unchanged.
    /// </summary>
    public string FilterKey(string key)
    {
        if (key.StartsWith("Alpha"))
        {
            return key.Substring(5);
        }
        else if (key == "Space" || key == "None" || key == "ToggleItemIcon")
        {
            return LanguageManager.Instance.GetString("ui." + key);
        }
        return key;
    }
}
