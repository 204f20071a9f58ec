/*
 * Builds and animates the list of save slots in a menu. Load scans each subfolder of
 * LevelPrefs.SavePath, creates a SaveViewer for every folder holding a playerData.bin, and
 * collects the entries' Animators into anims. Show and Hide play the panel's own clip and then
 * stagger each entry's clip by showDelay or hideDelay, while AnimTimer keeps the panel Animator
 * enabled only briefly. Deleting removes the folder from disk and the entry from anims before
 * destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class SaveList : MonoBehaviour
{
    public SaveViewer prefabSave;
    public Transform content;

    public float showDelay;
    public float showStartDelay;
    public float hideDelay;

    public ScrollRect scrollRect;

    Animator anim;
    IEnumerator animTimer;

    const string l_MenuIntro = "MenuIntro";
    const string l_MenuOut = "MenuOut";

    void Start()
    {
        anim = GetComponent<Animator>();
        Load();
        AnimTimer(.01f);
    }

    void Load()
    {
        string savePath = LevelPrefs.SavePath;

        // CreateDirectory returns the existing folder or creates it, so the scan also works when
        // no save folder exists yet.
        DirectoryInfo directoryInfo = Directory.CreateDirectory(savePath);

        foreach (var folder in directoryInfo.GetDirectories())
        {
            var files = folder.GetFiles("playerData.bin", SearchOption.TopDirectoryOnly);

            if (files.Length > 0)
            {
                SaveViewer saveViewer = Instantiate(prefabSave);
                saveViewer.transform.SetParent(content, false);
                saveViewer.Init(folder.Name, this);
            }
        }

        // Collects from every child of content that has an Animator, not only from the entries
        // just created.
        for (int i = 0; i < content.childCount; i++)
        {
            Animator animator = content.GetChild(i).GetComponent<Animator>();
            if (animator != null)
                anims.Add(animator);
        }
    }

    public void DeleteSave(SaveViewer saveViewer)
    {
        StartCoroutine(DoDeleteSave(saveViewer));
    }

    IEnumerator DoDeleteSave(SaveViewer saveViewer)
    {
        Animator anim = saveViewer.GetComponent<Animator>();
        anim.Play(l_MenuOut);

        // The folder is deleted at once; the 0.2 s wait only lets the out clip play before the
        // object is destroyed.
        Directory.Delete(LevelPrefs.SavePath + saveViewer.saveName, true);

        anims.Remove(anim);

        yield return new WaitForSeconds(.2f);

        Destroy(saveViewer.gameObject);

        // Waits one frame because Destroy takes effect at the end of the frame, so the removed
        // child would otherwise still count in content.childCount.
        yield return null;

        if (content.childCount <= 5)
            scrollRect.verticalNormalizedPosition = 1;
    }

    List<Animator> anims = new List<Animator>();

    public void Show()
    {
        anim.Play(l_MenuIntro);
        // StopAllCoroutines also halts any running DoShow, DoHide or AnimTimer coroutine;
        // AnimTimer then restarts its own timer.
        StopAllCoroutines();
        StartCoroutine(DoShow());
        AnimTimer(.3f);
    }

    public void Hide()
    {
        anim.Play(l_MenuOut);
        StopAllCoroutines();
        StartCoroutine(DoHide());
        AnimTimer(.3f);
    }

    IEnumerator DoShow()
    {
        yield return new WaitForSeconds(showStartDelay);

        scrollRect.verticalNormalizedPosition = 1;

        WaitForSeconds delay = new WaitForSeconds(showDelay);

        for (int i = 0; i < anims.Count; i++)
        {
            if (anims[i] != null)
            {
                anims[i].enabled = true;
                anims[i].Play(l_MenuIntro);

                yield return delay;
            }
        }

        yield return new WaitForSeconds(.3f);

        // Walks backward so RemoveAt does not shift entries that have not been visited yet. Null
        // entries are pruned and the rest are disabled until the next animation.
        for (int i = anims.Count - 1; i >= 0; i--)
        {
            if (anims[i] == null)
                anims.RemoveAt(i);
            else
                anims[i].enabled = false;
        }
    }
    IEnumerator DoHide()
    {
        WaitForSeconds delay = new WaitForSeconds(hideDelay);

        for (int i = 0; i < anims.Count; i++)
        {
            anims[i].enabled = true;
            anims[i].Play(l_MenuOut);

            yield return delay;
        }

        yield return new WaitForSeconds(.3f);

        for (int i = 0; i < anims.Count; i++)
        {
            anims[i].enabled = false;
        }
    }
    /// <summary>
    /// Enables the panel Animator for time seconds and replaces any pending timer, so the latest
    /// call decides when it is disabled.
    /// </summary>
    void AnimTimer(float time)
    {
        anim.enabled = true;

        if (animTimer != null)
            StopCoroutine(animTimer);

        animTimer = DoAnimTimer(time);
        StartCoroutine(animTimer);
    }

    IEnumerator DoAnimTimer(float time)
    {
        yield return new WaitForSeconds(time);

        anim.enabled = false;
    }
}
