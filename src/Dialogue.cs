/*
 * Runs one scripted conversation at a time. Start loads an RT_Dialogue script by name, binds the
 * script's actors from the game entities, and runs a loop coroutine hosted on MenuManager. The
 * loop walks the script's nodes, showing speech bubbles, a shared subtitle or a choice bubble.
 * Text nodes advance on mouse, Jump or Interact input, and choice nodes advance through
 * SelectChoice. When Stop is requested or the script runs out of nodes, the loop hides everything,
 * releases the actors and returns the game to Playing. Script events are routed through
 * CheckEvent, and the Wait flag freezes the loop while outside UI such as city selection is open.
 */
using RiseTalk;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Dialogue
{
    /// <summary>
    /// Raised by CheckEvent for "Select City" and for names that match no map or region event; a
    /// matched event returns before this is reached.
    /// </summary>
    public event RT_Dialogue.EventDelegate Event;

    /// <summary>
    /// Bound actors for the current script, keyed by ActorName. The dictionary is emptied at every
    /// Start, so actors from an earlier dialogue are never reused.
    /// </summary>
    private Dictionary<string, IActor> actors = new Dictionary<string, IActor>();
    /// <summary>
    /// Bubbles currently on screen. The loop hides and removes them between lines and all of them
    /// at the end.
    /// </summary>
    private List<SpeechBubble> currentBubbles = new List<SpeechBubble>();

    public IActor caller;

    public bool actorsLookAtPlayer;

    private RT_Dialogue rt_dialogue;

    /// <summary>
    /// Kept so a new Start can stop the previous loop, which prevents two loops from advancing the
    /// same script.
    /// </summary>
    private IEnumerator coroutine;
    /// <summary>
    /// Set when the next node should be read. The loop consumes it once per node, so each Continue
    /// is followed by exactly one node being shown.
    /// </summary>
    private bool goAhead;
    /// <summary>
    /// Checked only when goAhead is set, so a Stop request takes effect the next time the loop
    /// advances to a node.
    /// </summary>
    private bool stop;
    /// <summary>
    /// Blocks click advancing while a choice is shown. Only SelectChoice, or a failed chooser
    /// lookup, clears it.
    /// </summary>
    private bool currentIsChoice;
    /// <summary>
    /// While true, the loop skips all work each frame. CheckSelectCity sets it, and SelectCity or
    /// CancelCitySelect clears it.
    /// </summary>
    private bool wait;
    private bool dialogueZoom;

    /// <summary>
    /// The constructor overwrites this, so Instance always refers to the most recently constructed
    /// Dialogue.
    /// </summary>
    private static Dialogue instance;

    public bool Wait
    {
        get
        {
            return wait;
        }
        set
        {
            wait = value;
        }
    }

    public bool DialogueZoom
    {
        get
        {
            return dialogueZoom;
        }
    }

    public Dialogue()
    {
        instance = this;

        rt_dialogue = new RT_Dialogue();
        rt_dialogue.EventNode += CheckEvent;
    }

    /// <summary>
    /// This overload always zooms and makes actors face the player, with the caller supplied
    /// directly.
    /// </summary>
    public void Start(string dialogueName, IActor caller)
    {
        // Closes any open menu tab unless the quit tab is showing.
        if (MenuManager.Instance.CurrentTab != MenuManager.Tab.Quit)
            MenuManager.Instance.CurrentTab = MenuManager.Tab.None;

        dialogueZoom = true;
        this.caller = caller;
        actorsLookAtPlayer = true;
        // Actors are cleared before loading, so they are dropped even when the script is not
        // found.
        Clear();

        // The language code must be set before Load so that the script loads in the current
        // language.
        rt_dialogue.currentLanguage = LanguageManager.Instance.GetCurrentLanguageCode();
        bool success = rt_dialogue.Load(dialogueName);
        if (success == true)
        {
            GameManager.Instance.State = GameState.Dialogue;

            rt_dialogue.Start();

            UpdateActors(caller);
            goAhead = true;
            stop = false;

            if (coroutine != null)
                MenuManager.Instance.StopCoroutine(coroutine);

            coroutine = Update();
            MenuManager.Instance.StartCoroutine(coroutine);
        }
        else
        {
            MessageManager.Instance.AddMessage("Dialogue not found: " + dialogueName);
        }
    }

    /// <summary>
    /// This overload picks the caller by name among the game entities, but only if the loaded
    /// script lists that actor. Otherwise caller stays null and every actor is bound from the
    /// entities.
    /// </summary>
    public void Start(string dialogueName, string actorCaller, bool zoom, bool actorsLookAtPlayer)
    {
        if (MenuManager.Instance.CurrentTab != MenuManager.Tab.Quit)
            MenuManager.Instance.CurrentTab = MenuManager.Tab.None;

        dialogueZoom = zoom;
        caller = null;
        this.actorsLookAtPlayer = actorsLookAtPlayer;
        Clear();

        rt_dialogue.currentLanguage = LanguageManager.Instance.GetCurrentLanguageCode();
        bool success = rt_dialogue.Load(dialogueName);
        if (success == true)
        {
            GameManager.Instance.State = GameState.Dialogue;

            if (!string.IsNullOrEmpty(actorCaller))
            {
                foreach (var e in GameManager.Instance.Entities)
                {
                    IActor act = e.DialogueController;
                    if (act != null)
                    {
                        if (act.ActorName == actorCaller)
                        {
                            if (rt_dialogue.actors.Contains(act.ActorName))
                            {
                                caller = act;
                                break;
                            }
                        }
                    }
                }
            }

            rt_dialogue.Start();

            UpdateActors(caller);
            goAhead = true;
            stop = false;

            if (coroutine != null)
                MenuManager.Instance.StopCoroutine(coroutine);

            coroutine = Update();
            MenuManager.Instance.StartCoroutine(coroutine);
        }
        else
        {
            MessageManager.Instance.AddMessage("Dialogue not found: " + dialogueName);
        }
    }

    /// <summary>
    /// Each frame the loop yields first and then acts. For a text node, bubbles from other actors
    /// are hidden, unless the previous node was autoAdvance; a chain of autoAdvance lines therefore
    /// keeps several speakers visible together. A line tagged subtitle goes to the shared
    /// speechSubtitle instead of a bubble.
    /// </summary>
    private IEnumerator Update()
    {
        bool autoAdvance = false;
        bool subtitleActive = false;
        while (true)
        {
            yield return null;

            if (wait == false)
            {
                if (goAhead)
                {
                    goAhead = false;
                    // A null node means the script has ended, which triggers the same teardown as
                    // a Stop request.
                    RT_Node node = rt_dialogue.GetCurrentNode();

                    if (wait == false)
                    {
                        if (stop || node == null)
                        {
                            stop = false;
                            if (subtitleActive == true)
                            {
                                GameManager.Instance.speechSubtitle.Hide();
                                subtitleActive = false;
                            }
                            for (int i = 0; i < currentBubbles.Count; i++)
                            {
                                currentBubbles[i].Hide();
                            }
                            currentBubbles.Clear();

                            // The 0.5 s pause outlasts the bubbles' 0.3 s hide delay before the
                            // actors are released and the state returns to Playing.
                            yield return new WaitForSeconds(0.5f);

                            foreach (var a in actors.Values)
                            {
                                a.FinishDialogue();
                            }

                            GameManager.Instance.State = GameState.Playing;

                            yield break;
                        }
                    }

                    // A choice node replaces every bubble with a single choice bubble belonging to
                    // the choosing actor.
                    if (node is RT_ChoiceNode)
                    {
                        currentIsChoice = true;
                        RT_ChoiceNode cnode = node as RT_ChoiceNode;

                        SpeechBubble bubble = null;

                        // Verifica se tem Som
                        string sound;
                        cnode.TryGetParameter("sound", out sound);
                        if (currentBubbles.Count > 0)
                        {
                            for (int i = 0; i < currentBubbles.Count; i++)
                            {
                                currentBubbles[i].Hide();
                            }
                        }
                        currentBubbles.Clear();

                        IActor chooser = GetActor(cnode.actorName);
                        // If the chooser is missing, stop and goAhead are both set, so the next
                        // frame tears the dialogue down instead of waiting for a choice.
                        if (chooser == null)
                        {
                            currentIsChoice = false;
                            stop = true;
                            goAhead = true;
                            continue;
                        }
                        bubble = chooser.DialogueChoice(cnode.ChoicesAsString(), sound);
                        currentBubbles.Add(bubble);
                    }
                    else if (node is RT_TextNode)
                    {
                        RT_TextNode tnode = node as RT_TextNode;

                        SpeechBubble bubble = null;

                        // Verifica se tem Som
                        string sound;
                        tnode.TryGetParameter("sound", out sound);

                        // Verifica se é uma fala de autoAdvance
                        // Se for, não limpa os bubbles
                        bool isSubtitle = tnode.ContainsParameter("subtitle");
                        // While the previous node was autoAdvance, nothing is cleared and bubbles
                        // accumulate.
                        if (autoAdvance == false)
                        {
                            // Se o node for diferente, limpa os bubbles
                            for (int i = currentBubbles.Count - 1; i >= 0; i--)
                            {
                                // The list is walked backwards so RemoveAt does not skip the
                                // element that shifts into the removed slot.
                                if (currentBubbles[i].actorName != tnode.actorName)
                                {
                                    currentBubbles[i].Hide();
                                    currentBubbles.RemoveAt(i);
                                }
                            }

                            // Se essa fala não for um subtitle, e tinha subtitle na tela antes, mata e limpa a variavel
                            if (subtitleActive == true && isSubtitle == false)
                            {
                                GameManager.Instance.speechSubtitle.Hide();
                                subtitleActive = false;
                            }
                        }

                        if (isSubtitle)
                        {
                            // Subtitle text goes through TextEvaluation, while bubble text is
                            // passed to DialogueTalk as written in the script.
                            string text = TextEvaluation.Evaluate(tnode.Text);
                            if (subtitleActive == true)
                            { 
                                GameManager.Instance.speechSubtitle.Change(text, sound);
                            }
                            else
                            {
                                GameManager.Instance.speechSubtitle.InitSubtitle(text, sound, true);
                                subtitleActive = true;
                            }
                        }
                        else
                        {
                            IActor speaker = GetActor(tnode.actorName);
                            string animationName;
                            if (speaker != null && tnode.TryGetParameter("animation", out animationName))
                            {
                                bubble = speaker.DialogueTalk(tnode.Text, animationName, sound);
                            }
                            else if (speaker != null)
                            {
                                bubble = speaker.DialogueTalk(tnode.Text, sound);
                            }
                        }

                        // The Contains check stops a bubble from being listed twice when the
                        // speaker's DialogueTalk returns a bubble that is already in the list.
                        if (!isSubtitle && bubble != null && currentBubbles.Contains(bubble) == false)
                            currentBubbles.Add(bubble);

                        // The script advances at once with goAhead set, so the next node is shown
                        // on the following frame without any input.
                        if (tnode.ContainsParameter("autoAdvance"))
                        {
                            goAhead = true;
                            rt_dialogue.Continue();
                            autoAdvance = true;
                            continue;
                        }
                        else
                        {
                            autoAdvance = false;
                        }
                    }
                }
                else if(currentIsChoice == false)
                {
                    // The first press finishes any text still being revealed, because Continue
                    // returns false in that case. A later press advances the script. Every bubble
                    // is asked, so they all complete on the same press.
                    if (Input.GetMouseButtonDown(0) || cInput.GetKeyDown("Jump") || cInput.GetKeyDown("Interact"))
                    {
                        bool canContinue = true;
                        if (subtitleActive == true)
                        {
                            if (GameManager.Instance.speechSubtitle.Continue() == false)
                            {
                                canContinue = false;
                            }
                        }


                        for (int i = 0; i < currentBubbles.Count; i++)
                        {
                            if (currentBubbles[i].Continue() == false)
                            {
                                canContinue = false;
                            }
                        }
                        
                        if (canContinue == true)
                        {
                            goAhead = true;
                            rt_dialogue.Continue();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used by CheckSelectCity to clear the screen before the city picker opens.
    /// </summary>
    public void ClearBubbles()
    {
        // Limpa os bubbles
        if (currentBubbles.Count > 0)
        {
            for (int i = 0; i < currentBubbles.Count; i++)
            {
                currentBubbles[i].Hide();
            }
        }
        currentBubbles.Clear();
    }

    /// <summary>
    /// Map events are searched first, then region events. The first event group whose name matches
    /// runs and returns.
    /// </summary>
    public void CheckEvent(string name)
    {
        if(name == "Select City")
        {
            CheckSelectCity();
        }
        else
        {
            if(Region.Instance.map != null)
                foreach (EventActionGroup eventAction in Region.Instance.map.events)
                {
                    if (eventAction.name == name)
                    {
                        eventAction.ExecuteInDialogue();
                        return;
                    }
                }

            foreach (EventActionGroup eventAction in Region.Instance.events)
            {
                if (eventAction.name == name)
                {
                    eventAction.ExecuteInDialogue();
                    return;
                }
            }
        }

        if(Event != null)
            Event(name);

    }

    /// <summary>
    /// The picker opens only when the caller is a DialogueController whose npc has no city. Wait is
    /// set so the loop freezes until SelectCity or CancelCitySelect runs.
    /// </summary>
    public void CheckSelectCity()
    {
        if(caller is EntityManager.DialogueController controller)
        {
            if(controller.npc != null && controller.npc.City == null)
            {
                ClearBubbles();
                wait = true;
                MenuManager.Instance.selectCity.Refresh();
                MenuManager.Instance.selectCity.Show();
                // Both callbacks unsubscribe both handlers, so each opening of the picker leaves
                // no handler attached afterwards.
                MenuManager.Instance.selectCity.CancelSelect += CancelCitySelect;
                MenuManager.Instance.selectCity.Select += SelectCity;
            }
        }
    }

    /// <summary>
    /// Assigns the npc to the chosen city and registers its data with the city. It then queues the
    /// two spoken lines as a farewell.
    /// </summary>
    public void SelectCity(City city)
    {
        EntityManager.DialogueController controller = caller as EntityManager.DialogueController;
        MenuManager.Instance.selectCity.CancelSelect -= CancelCitySelect;
        MenuManager.Instance.selectCity.Select -= SelectCity;
        wait = false;
        controller.npc.City = city;
        // Its chunk is saved again, now without it: the city keeps it from here on.
        if (controller.npc.entity.chunk != null)
            controller.npc.entity.chunk.MarkToSave();
        controller.npc.NpcData.ValidateToCity();
        city.AddNPC(controller.npc.NpcData);
        controller.SpeakCode("NPC Go Town");
        controller.SpeakCode("Bye");
    }

    public void CancelCitySelect()
    {
        MenuManager.Instance.selectCity.CancelSelect -= CancelCitySelect;
        MenuManager.Instance.selectCity.Select -= SelectCity;
        wait = false;
    }

    /// <summary>
    /// Reached through SpeechBubble.SelectChoice. The choice index picks the branch, and goAhead
    /// makes the loop show that branch's node on the next frame.
    /// </summary>
    public void SelectChoice(int choice)
    {
        currentIsChoice = false;
        goAhead = true;
        rt_dialogue.Continue(choice);
    }

    /// <summary>
    /// A missing name is reported both in the in-game message log and in the Unity console.
    /// </summary>
    public IActor GetActor(string name)
    {
        if (actors.ContainsKey(name))
            return actors[name];
        else
        {
            MessageManager.Instance.AddMessage("Actor not found: " + name);
            Debug.LogWarning("Actor not found: " + name);
            // A missing actor yields null: Update skips that actor's line, and ends the dialogue at a choice.
            return null;
        }
    }

    /// <summary>
    /// Only sets a flag; see the stop field for when it takes effect.
    /// </summary>
    public void Stop()
    {
        stop = true;
    }

    /// <summary>
    /// The caller is bound first, so it wins over any entity with the same ActorName. Entities are
    /// then bound until the count reaches the script's actor count. For example, with three script
    /// actors and a matched caller the count starts at 1, and the loop breaks after two more
    /// matches.
    /// </summary>
    private void UpdateActors(IActor caller)
    {
        int count = 0;

        if (caller != null && rt_dialogue.actors.Contains(caller.ActorName))
        {
            actors.Add(caller.ActorName, caller);
            caller.InitDialogue();
            count = 1;
        }

        foreach (var entities in GameManager.Instance.Entities)
        {
            IActor actor = entities.DialogueController;

            if (actor != null && actors.ContainsKey(actor.ActorName) == false && rt_dialogue.actors.Contains(actor.ActorName))
            {
                actors.Add(actor.ActorName, actor);
                actor.InitDialogue();

                count += 1;
                if (count == rt_dialogue.actors.Count)
                    break;
            }
        }
    }

    /// <summary>
    /// Only actors are cleared here; bubbles are handled by the loop and ClearBubbles.
    /// </summary>
    private void Clear()
    {
        actors.Clear();
    }

    public static Dialogue Instance { get
        {
            return instance;
        } }
}
