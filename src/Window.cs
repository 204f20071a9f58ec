/*
 * An animated window with tabs. Open and Close set the Animator's Open flag and optionally play
 * sounds, and each call runs the Animator only for a short time through AnimTimer. When that time
 * ends, the Animator is disabled, and the canvas is turned off if the window ended closed. Start
 * links the tabs to this window and activates the first one. SetActiveTab deactivates the other
 * tabs and raises ChangeTab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Window : MonoBehaviour
{
    public string windowName;
    public List<Tab> tabs;
    public Scrollbar scrollbar;
    public Canvas canvas;
    public bool openSound = true;
    public bool closeSound = true;

    protected Animator anim;
    private IEnumerator animTimer;
    private Tab activeTab;

    public Tab ActiveTab
    {
        get
        {
            return activeTab;
        }
    }

    public event System.EventHandler ChangeTab;
    public void OnChangeTab()
    {
        if (ChangeTab != null)
        {
            ChangeTab(this, System.EventArgs.Empty);
        }
    }

    public virtual void Open()
    {
        Open(true);
    }

    public virtual void Open(bool playSound)
    {
        if(canvas != null)
        {
            canvas.enabled = true;
        }
        if (scrollbar != null)
        {
            StartCoroutine(UpScroll());
        }
        AnimTimer(0.3f);
        anim.SetBool("Open", true);
        if(playSound && openSound)
        {
            AudioManager.Instance.OpenWindow();
        }
    }

    public virtual void Close()
    {
        Close(true);
    }

    public virtual void Close(bool playSound)
    {
        // Closing acts only while the window is shown and open, so repeated calls do not replay
        // the animation or the sound.
        if (canvas == null || canvas.enabled)
        {
            if (isOpen)
            {
                AnimTimer(0.3f);
                anim.SetBool("Open", false);
                if (playSound && closeSound)
                {
                    AudioManager.Instance.CloseWindow();
                }
            }
        }
    }

    public bool isOpen
    {
        get
        {
            // Reads anim, which is assigned in Start, so this needs Start to have run.
            return gameObject.activeInHierarchy && anim.GetBool("Open");
        }
    }

    protected virtual void Start()
    {
        anim = GetComponent<Animator>();
        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].parentWindow = this;
        }
        if (tabs.Count > 0)
        {
            tabs[0].SetActive();
            activeTab = tabs[0];
        }
        // A very short timer disables the Animator right after startup and hides the canvas if the
        // window starts closed.
        AnimTimer(0.01f);
    }

    System.Collections.IEnumerator UpScroll()
    {
        // Waiting two frames lets the reopened content lay out before the scrollbar is set near
        // its maximum.
        yield return null;
        yield return null;
        scrollbar.value = 0.9999f;
    }

    public void SetActiveTab(Tab tab)
    {
        activeTab = tab;
        // Only the other tabs are changed, and the given tab's own state is left untouched.
        for (int i = 0; i < tabs.Count; i++)
        {
            if (tabs[i] != tab)
            {
                tabs[i].SetInactive();
            }
        }
        OnChangeTab();
    }

    void AnimTimer(float time)
    {
        anim.enabled = true;
        // Stopping the older timer keeps it from disabling the Animator in the middle of a newer
        // animation.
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
        if (!isOpen)
        {
            // This also cancels a pending UpScroll for the closed window.
            StopAllCoroutines();
            if(canvas != null)
            {
                canvas.enabled = false;
            }
        }
    }
}
