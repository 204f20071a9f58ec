/*
 * A screen-space bubble that follows a world transform and holds either a line of text or a list
 * of SpeechChoice buttons. The Follow coroutine drives its lifetime: after a 0.1 s delay it plays
 * the show animation and reveals text character by character while tracking the target. When the
 * timer runs out it plays queued lines, then hides and returns itself to GameManager's bubble
 * pool. In dialogue the timer is 100000 s, so the bubble stays until Hide is called; otherwise the
 * lifetime grows with the text length. Choice rows are borrowed from and returned to a separate
 * pool.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubble : MonoBehaviour
{
    public TextMeshProUGUI text;
    public Animator animator;
    public Image continueIcon;
    public RectTransform backTransform;
    public RectTransform contentTransform;
    public RectTransform choicesTransform;
    public Image background;
    public Image border;
    public Image shadow;
    public Sprite smallSprite;
    public Sprite smallShadow;
    public Sprite bigSprite;
    public Sprite bigShadow;

    /// <summary>
    /// Canvas whose RectTransform size scales viewport positions in SetPosition.
    /// </summary>
    [HideInInspector] public Canvas canvas;
    [HideInInspector] public string actorName;

    public float revealSpeed = 1;
    public float changeSizeSpeed = 1;

    /// <summary>
    /// Fractional count of revealed characters; it grows by revealSpeed per second and is truncated
    /// into maxVisibleCharacters.
    /// </summary>
    protected float visibleCount;
    protected int totalVisibleCharacters;
    protected float iniTimer;
    /// <summary>
    /// Counts down the remaining lifetime; iniTimer holds the starting value so elapsed time is
    /// iniTimer minus timer.
    /// </summary>
    protected float timer;
    protected Vector2 uiOffset;
    protected IEnumerator offsetCoroutine;

    protected bool isChoice;
    protected List<SpeechChoice> speechChoices = new List<SpeechChoice>();

    protected SFX textSound;
    protected SFX parameterSound;

    protected Transform toFollow;
    /// <summary>
    /// Lines waiting to play after the current line's timer expires, each with its own sound.
    /// </summary>
    protected Queue<BubbleData> textQueue = new Queue<BubbleData>();

    public event System.EventHandler Hid;

    protected virtual string Text
    {
        get
        {
            return text.text;
        }
        set
        {
            text.text = value;
            text.ForceMeshUpdate();
            // The mesh is rebuilt first so characterCount is current. Five or more characters
            // select the big sprites; for example "Hi!" has three characters and gets the small
            // ones.
            if(text.textInfo.characterCount >= 5)
            {
                background.sprite = bigSprite;
                border.sprite = bigSprite;
                shadow.sprite = bigShadow;
            }
            else
            {
                background.sprite = smallSprite;
                border.sprite = smallSprite;
                shadow.sprite = smallShadow;
            }
        }
    }

    /// <summary>
    /// Subscribers are invoked once and then all removed, so listeners from one use of a pooled
    /// bubble never fire on its next use.
    /// </summary>
    protected void OnHid()
    {
        if(Hid != null)
        {
            System.EventHandler handler = Hid;
            handler(this, System.EventArgs.Empty);
            foreach (System.Delegate del in handler.GetInvocationList())
            {
                Hid -= (System.EventHandler)del;
            }
        }
    }

    public void Init(Transform toFollow, string actorName, string soundName, string[] choices)
    {
        Init(toFollow, Vector3.zero, actorName, soundName, choices);
    }

    /// <summary>
    /// Choice setup: the text is empty and no continue icon is shown. Each row shows after 0.3 +
    /// 0.05·i s, so the third row (i = 2) appears at 0.4 s.
    /// </summary>
    public void Init(Transform toFollow, Vector3 offset, string actorName, string soundName, string[] choices)
    {
        this.toFollow = toFollow;
        this.actorName = actorName;

        transform.SetAsLastSibling();
        uiOffset = Vector2.zero;
        Text = "";
        // The back panel starts at 45×30 and is lerped toward the content size inside Follow.
        backTransform.sizeDelta = new Vector2(45, 30);
        isChoice = true;
        continueIcon.enabled = false;

        // Sound do Speak
        parameterSound = AudioManager.Instance.Spawn(soundName, toFollow.position, true);
        if (parameterSound != null)
        {
            parameterSound.Play();
        }

        for (int i = 0; i < choices.Length; i++)
        {
            SpeechChoice sC = GameManager.Instance.SpeechChoicePool;
            speechChoices.Add(sC);
            sC.Init(this, choices[i], i, 0.3f + i * 0.05f);
        }

        StartCoroutine(Follow(toFollow, offset, 100000, false));
    }

    public void Init(Transform toFollow, string speech, string actorName, string soundName, bool inDialogue = false)
    {
        Init(toFollow, Vector3.zero, speech, actorName, soundName, inDialogue);
    }

    /// <summary>
    /// A text bubble outside dialogue lasts 2 + 0.06 s per character; for example a 50-character
    /// line lasts 5 s. In dialogue the bubble stays up and shows the continue icon once the text is
    /// fully revealed.
    /// </summary>
    public void Init(Transform toFollow, Vector3 offset, string speech, string actorName, string soundName, bool inDialogue = false)
    {
        this.toFollow = toFollow;
        this.actorName = actorName;

        transform.SetAsLastSibling();
        uiOffset = Vector2.zero;
        isChoice = false;
        Text = speech;
        backTransform.sizeDelta = new Vector2(45, 30);
        continueIcon.enabled = false;

        // Sound do Speak
        parameterSound = AudioManager.Instance.Spawn(soundName, toFollow.position, true);
        if (parameterSound != null)
        {
            parameterSound.Play();
        }

        if (inDialogue)
        {
            StartCoroutine(Follow(toFollow, offset, 100000, inDialogue));
        }
        else
        {
            StartCoroutine(Follow(toFollow, offset, 2 + speech.Length * 0.06f, inDialogue));
        }
    }

    public bool CompareText(string text)
    {
        return Text == text;
    }

    public void Enqueue(string text, string soundName)
    {
        textQueue.Enqueue(new BubbleData(text, soundName));
    }

    /// <summary>
    /// Restarts the reveal from zero and resets timer to iniTimer, so a changed line gets the same
    /// lifetime as the first one. A new sound is spawned only while a target is being followed.
    /// </summary>
    public virtual void Change(string text, string soundName)
    {
        if(isChoice == true)
            ClearChoices();

        Text = text;
        visibleCount = 0;
        totalVisibleCharacters = this.text.textInfo.characterCount;
        this.text.maxVisibleCharacters = 0;
        continueIcon.enabled = false;
        timer = iniTimer;

        // Change Sound
        if(parameterSound != null)
            parameterSound.Stop();
        if(toFollow != null)
            parameterSound = AudioManager.Instance.Spawn(soundName, toFollow.position, true);
        if (parameterSound != null)
        {
            parameterSound.Play();
        }
    }

    /// <summary>
    /// Switches the bubble to choice mode and adds a pooled row for each choice string.
    /// </summary>
    public void Change(string[] choices, string soundName)
    {
        Text = "";
        isChoice = true;
        continueIcon.enabled = false;

        // Change Sound
        if (parameterSound != null)
            parameterSound.Stop();
        if (toFollow != null)
            parameterSound = AudioManager.Instance.Spawn(soundName, toFollow.position, true);
        if (parameterSound != null)
        {
            parameterSound.Play();
        }

        for (int i = 0; i < choices.Length; i++)
        {
            SpeechChoice sC = GameManager.Instance.SpeechChoicePool;
            speechChoices.Add(sC);
            sC.Init(this, choices[i], i, 0.3f + i * 0.05f);
        }
    }

    private IEnumerator Follow(Transform toFollow, Vector3 offset, float time, bool showContinueIcon)
    {
        yield return new WaitForSeconds(0.1f);

        iniTimer = time;
        timer = time;
        totalVisibleCharacters = this.text.textInfo.characterCount;
        visibleCount = 0;
        this.text.maxVisibleCharacters = 0;

        animator.Play("SpeechBubbleShow");

        while (true)
        {
            while (timer > 0 && toFollow)
            {
                timer -= Time.deltaTime;

                SetPosition(toFollow.position + offset);

                if(backTransform.sizeDelta != contentTransform.sizeDelta)
                {
                    backTransform.sizeDelta = Vector2.Lerp(backTransform.sizeDelta, contentTransform.sizeDelta, changeSizeSpeed * Time.deltaTime);
                }

                // Typing starts once 0.3 s have passed. At a revealSpeed of 30, a 60-character
                // line takes 2 s to reveal.
                if (visibleCount < totalVisibleCharacters && iniTimer - timer > 0.3f)
                {
                    // The typing sound plays only in dialogue mode; when the reveal completes it
                    // stops and the continue icon appears.
                    if(textSound == null & showContinueIcon)
                    {
                        textSound = AudioManager.Instance.GetTextSound();
                        textSound.Play();
                    }

                    visibleCount += revealSpeed * Time.deltaTime;
                    text.maxVisibleCharacters = (int)visibleCount;

                    if(visibleCount >= totalVisibleCharacters && showContinueIcon)
                    {
                        if (textSound.IsPlaying)
                            textSound.Stop();
                        textSound = null;
                        continueIcon.enabled = true;
                    }
                }

                yield return null;
            }

            // Each queued line replaces the text and gets a fresh 2 + 0.06 s per character
            // lifetime.
            if (textQueue.Count <= 0)
                break;

            BubbleData bubbleData = textQueue.Dequeue();
            Change(bubbleData.text, bubbleData.soundName);
            timer = 2 + bubbleData.text.Length * 0.06f;
            iniTimer = timer;
        }

        // Keeps following the target during the 0.3 s hide animation, then fires Hid and returns
        // to the pool.
        animator.Play("SpeechBubbleHide");
        timer = 0.3f;
        while(timer > 0 && toFollow)
        {
            timer -= Time.deltaTime;
            SetPosition(toFollow.position + offset);
            yield return null;
        }

        OnHid();
        GameManager.Instance.SpeechBubblePool = this;
    }

    /// <summary>
    /// Stops every coroutine, including Follow and any offset lerp. Hid fires immediately, but the
    /// bubble returns to the pool only after 0.3 s.
    /// </summary>
    public virtual void Hide()
    {
        if (parameterSound != null)
            parameterSound.Stop();
        if (textSound != null)
        {
            textSound.Stop();
            textSound = null;
        }
        StopAllCoroutines();
        animator.Play("SpeechBubbleHide");
        ClearChoices();
        OnHid();
        StartCoroutine(DoHide());
    }

    private IEnumerator DoHide()
    {
        yield return new WaitForSeconds(0.3f);
        GameManager.Instance.SpeechBubblePool = this;
    }

    /// <summary>
    /// Restarts the offset lerp toward the new target; SetPosition adds uiOffset each frame.
    /// </summary>
    public void SetUIOffset(Vector2 offset)
    {
        Vector2 targetOffset = offset;

        if (offsetCoroutine != null)
        {
            StopCoroutine(offsetCoroutine);
        }

        offsetCoroutine = ChangeOffset(targetOffset);
        StartCoroutine(offsetCoroutine);
    }

    private IEnumerator ChangeOffset(Vector2 targetOffset)
    {
        while (uiOffset != targetOffset)
        {
            uiOffset = Vector3.Lerp(uiOffset, targetOffset, changeSizeSpeed * Time.deltaTime);
            yield return null;
        }
    }

    protected void ClearChoices()
    {
        foreach(SpeechChoice sC in speechChoices)
        {
            sC.anim.SetBool("Show", false);
            sC.gameObject.SetActive(false);
            sC.transform.SetParent(GameManager.Instance.speechBubbleContainer);
            GameManager.Instance.SpeechChoicePool = sC;
        }
        speechChoices.Clear();
        isChoice = false;
    }

    public void SelectChoice(int index)
    {
        AudioManager.Instance.Click();
        GameManager.Instance.Dialogue.SelectChoice(index);
    }

    /// <summary>
    /// If text is still being revealed, this call shows it all and returns false; once the text is
    /// complete it returns true. Dialogue's loop advances only after every bubble returns true.
    /// </summary>
    public virtual bool Continue()
    {
        if (visibleCount < totalVisibleCharacters)
        {
            visibleCount = totalVisibleCharacters;
            text.maxVisibleCharacters = (int)visibleCount;
            continueIcon.enabled = true;
            if (textSound != null)
            {
                textSound.Stop();
                textSound = null;
            }
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Jumps the hide animation to its end (normalized time 1) and returns to the pool in the same
    /// frame.
    /// </summary>
    public void InstantHide()
    {
        if (parameterSound != null)
            parameterSound.Stop();
        if (textSound != null)
        {
            textSound.Stop();
            textSound = null;
        }
        StopAllCoroutines();
        ClearChoices();
        animator.Play("SpeechBubbleHide", 0, 1);
        OnHid();

        GameManager.Instance.SpeechBubblePool = this;
    }

    /// <summary>
    /// Scales the target's viewport point by the canvas size. For example, viewport (0.5, 0.25) on
    /// a 1920×1080 canvas gives (960, 270) before uiOffset is added.
    /// </summary>
    private void SetPosition(Vector3 position)
    {
        Vector2 ViewportPosition = Utils.CamMain.WorldToViewportPoint(position);
        Vector2 WorldObject_ScreenPosition = new Vector2(
        ((ViewportPosition.x * canvas.transform.GetComponent<RectTransform>().sizeDelta.x)),
        ((ViewportPosition.y * canvas.transform.GetComponent<RectTransform>().sizeDelta.y)));
        transform.GetComponent<RectTransform>().anchoredPosition = WorldObject_ScreenPosition + uiOffset;
    }

    /// <summary>
    /// A queued line and the sound that plays with it.
    /// </summary>
    public struct BubbleData
    {
        public string text;
        public string soundName;

        public BubbleData(string text, string soundName)
        {
            this.text = text;
            this.soundName = soundName;
        }
    }
}
