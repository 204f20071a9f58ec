/*
 * Subtitle variant of a speech bubble: shows a line with its sound, lets the player continue after
 * two seconds, and plays queued lines before hiding. InitSubtitle starts the DoUpdate loop, which
 * counts down the timer, grows the backing toward the content size and pulls from textQueue when
 * time runs out; Change swaps text through a hide-show animation, with the changing flag holding
 * back continuation meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class SpeechSubtitle : SpeechBubble {

    private bool allowContinue;
    private bool changing;

    public void InitSubtitle(string speech, string soundName, bool inDialogue = false)
    {
        Text = speech;
        backTransform.sizeDelta = new Vector2(45, 30);
        continueIcon.enabled = false;
        allowContinue = false;
        parameterSound = AudioManager.Instance.Spawn(soundName, GameManager.Instance.player.transform.position, true);
        if (parameterSound != null)
            parameterSound.Play();
        if (inDialogue)
            StartCoroutine(DoUpdate(100000, inDialogue));
        else
            StartCoroutine(DoUpdate(2f + speech.Length * 0.06f, inDialogue));
    }

    public override void Hide()
    {
        if (parameterSound != null)
            parameterSound.Stop();
        StopAllCoroutines();
        changing = false;
        continueIcon.enabled = false;
        animator.Play("SpeechBubbleHide");
        ClearChoices();
        OnHid();
    }

    protected override string Text
    {
        get { return text.text; }
        set {
            text.text = value;
            text.ForceMeshUpdate();
            // ForceMeshUpdate makes characterCount current; five or more rendered characters
            // switch to the big shadow.
            if (text.textInfo.characterCount >= 5)
                shadow.sprite = bigShadow;
            else
                shadow.sprite = smallShadow;
            }
    }

    public override void Change(string text, string soundName)
    {
        allowContinue = false;
        StartCoroutine(DoChange(text, soundName));
    }

    private IEnumerator DoChange(string text, string soundName)
    {
        changing = true;
        continueIcon.enabled = false;
        animator.Play("SpeechBubbleHide");
        // Stays hidden 1.4 s before swapping text and restarting the timer.
        yield return new WaitForSeconds(1.4f);
        if (isChoice)
            ClearChoices();
        Text = text;
        timer = iniTimer;
        animator.Play("SpeechBubbleShow");
        if (parameterSound != null)
            parameterSound.Stop();
        parameterSound = AudioManager.Instance.Spawn(soundName, GameManager.Instance.player.transform.position, true);
        if (parameterSound != null)
            parameterSound.Play();
        changing = false;
    }

    public override bool Continue()
    {
        if (allowContinue) {
            if (parameterSound != null) {
                parameterSound.Stop();
                parameterSound = null;
            }
            return true;
        }
        return false;
    }

    private IEnumerator DoUpdate(float time, bool showContinueIcon)
    {
        yield return new WaitForSeconds(0.1f);
        iniTimer = time;
        timer = time;

        animator.Play("SpeechBubbleShow");
        continueIcon.enabled = false;
        while (true)
        {
            if (timer > 0)
            {
                timer -= Time.deltaTime;
                if (backTransform.sizeDelta != contentTransform.sizeDelta)
                    backTransform.sizeDelta = Vector2.Lerp(backTransform.sizeDelta, contentTransform.sizeDelta, changeSizeSpeed * Time.deltaTime);
                // Continuation opens once 2 s of this line have passed and no change is in
                // progress.
                if (!changing && iniTimer - timer > 2f)
                {
                    continueIcon.enabled = showContinueIcon;
                    allowContinue = true;
                }
                yield return null;
            }
            else if (textQueue.Count > 0)
            {
                BubbleData data = textQueue.Dequeue();
                Change(data.text, data.soundName);
                // The queued line lasts 1.5 s plus 0.06 s per character; DoChange resets timer to
                // this iniTimer once the new text shows, so the full duration counts from then.
                timer = 1.5f + data.text.Length * 0.06f;
                this.iniTimer = timer;
            }
            else
                break;
        }
        // With the queue empty, plays the hide animation and waits 0.3 s before OnHid.
        animator.Play("SpeechBubbleHide");
        timer = 0.3f;
        while (timer > 0)
        {
            timer -= Time.deltaTime;
            yield return null;
        }
        OnHid();
    }
}
