/*
 * Runs a scripted sequence of event actions as a Unity coroutine, and reads and writes that
 * sequence from a binary stream. An Execute method, which works only in the Region scene, starts
 * DoExecute on the game manager or on a given entity. DoExecute walks the actions array in order,
 * switches on each action's type, and turns its pos1/pos2 into region positions by adding root.
 * Some actions suspend the coroutine: waits, animations, one-frame yields, and a blocking Walk
 * that sets stopExecution until the walker's input raises EndAction and ContinueExecuting clears
 * it. SaveToStream and LoadFromStream must keep the same field order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class EventActionGroup
{
    /// <summary>
    /// SaveToStream writes this value first in every stream.
    /// </summary>
    public const byte version = 9;

    public string name;
    public EventAction[] actions;
    /// <summary>
    /// Offset added to every action's pos1 and pos2 before use, so positions inside actions are
    /// relative. For example, pos1 (2, 3) with root (10, 20) targets (12, 23).
    /// </summary>
    public Vector2i root;

    /// <summary>
    /// Set by a blocking Walk and cleared by ContinueExecuting; DoExecute polls it once per frame
    /// after each action. It belongs to the group, so every coroutine running this group at the
    /// same time sees the same flag.
    /// </summary>
    private bool stopExecution;


    /// <summary>
    /// Starts with an empty name and an empty array, so DoExecute runs no actions and SaveToStream
    /// writes a count of 0.
    /// </summary>
    public EventActionGroup()
    {
        name = "";
        actions = new EventAction[0];
    }

    public EventActionGroup(EventActionGroup other)
    {
        name = other.name;
        // Gives the copy its own array of equal length, so replacing entries in one group's array
        // does not change the other's.
        actions = new EventAction[other.actions.Length];
        Array.Copy(other.actions, actions, other.actions.Length);
        root = other.root;
    }

    /// <summary>
    /// Execute the event actions.
    /// </summary>
    public void Execute()
    {
        // Outside the Region scene nothing starts; the call just returns.
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Region) return;
        GameManager.Instance.StartCoroutine(DoExecute());
    }

    /// <summary>
    /// Execute the event actions on an entity.
    /// </summary>
    public void Execute(EntityManager.Entity entity)
    {
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Region) return;
        // Runs on the entity's own MonoBehaviour, so under Unity's usual rule the sequence stops
        // if that entity's object is disabled or destroyed. The other two variants run on
        // GameManager instead.
        entity.StartCoroutine(DoExecute());
    }

    public void ExecuteInDialogue()
    {
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Region) return;
        // Passes inDialogue, so DoExecute clears the bubbles and holds Dialogue.Wait true until
        // the last action finishes.
        GameManager.Instance.StartCoroutine(DoExecute(true));
    }

    private IEnumerator DoExecute(bool inDialogue = false)
    {
        if(inDialogue)
        {
            // Wait is set before the first action and cleared only after the loop, so it stays
            // true for the whole sequence, including any pauses.
            GameManager.Instance.Dialogue.ClearBubbles();
            GameManager.Instance.Dialogue.Wait = true;
        }

        // Actions run in array order; Speak and Loop can change i to end the run early or to jump.
        for (int i = 0; i < actions.Length; i++)
        {
            switch (actions[i].actionType)
            {
                case EventAction.ActionType.Exit:
                    // value1 is the destination region ID and value2 the start ID. Both go to the
                    // player, and the save name and region are stored in PlayerPrefs before a
                    // scene is chosen.
                    string endRegion = ((string)actions[i].value1);
                    GameManager.Instance.player.regionID = endRegion;
                    GameManager.Instance.player.startID = ((string)actions[i].value2);
                    PlayerPrefs.SetString("saveName", GameManager.Instance.SaveName);
                    PlayerPrefs.SetString("region", endRegion);
                    // The ID "WorldMap" loads the WorldMap scene. An ID beginning with '#' whose
                    // file SavePath/SaveName/Regions/<ID without '#'>.rf does not exist loads
                    // RegionGenerator. Everything else, including '#' IDs that already have a
                    // file, loads Region. For example, "#cave" with no cave.rf goes to
                    // RegionGenerator.
                    if (endRegion == "WorldMap")
                    {
                        GameManager.Instance.SaveAndQuit("WorldMap");
                    }
                    else if (endRegion.StartsWith("#") && !File.Exists(LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Regions/" + endRegion.Substring(1) + ".rf"))
                    {
                        GameManager.Instance.SaveAndQuit("RegionGenerator");
                    }
                    else
                    {
                        GameManager.Instance.SaveAndQuit("Region");
                    }

                    break;
                case EventAction.ActionType.AddMessage:
                    MessageManager.Instance.AddLangMessage((string)actions[i].value1);
                    break;
                case EventAction.ActionType.Wait:
                    // value1 must hold a boxed float; unboxing a boxed value of any other type
                    // throws.
                    yield return new WaitForSeconds((float)actions[i].value1);
                    break;
                case EventAction.ActionType.SetActive:
                    // Looks up the registered block at the root-shifted pos1. Nothing happens if
                    // it has no world item; otherwise value2 picks Activate or Deactivate.
                    BlockItemMarked registered = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                    if(registered.worldItem != null)
                    {
                        if((bool)actions[i].value2)
                        {
                            registered.worldItem.Activate(true);
                        }
                        else
                        {
                            registered.worldItem.Deactivate(true);
                        }
                    }
                    break;
                case EventAction.ActionType.DamageBlock:
                    Vector2i temp = (actions[i].pos1 + root);
                    ChunkBlock chunkBlock = Region.Instance.GetChunkBlock(temp.x, temp.y);
                    // Passes value1 as a byte for DamageBlock's first argument, along with the
                    // chunk-local x and y that GetChunkBlock returns.
                    chunkBlock.chunk.DamageBlock((byte)actions[i].value1, chunkBlock.x, chunkBlock.y, 1, false, false, true);
                    break;
                case EventAction.ActionType.DamageBlockArea:
                    Vector2i start = (actions[i].pos1 + root);
                    Vector2i end = (actions[i].pos2 + root);

                    // Normalises the corners so start holds the smaller x and the larger y,
                    // letting both loops count upward. For example, pos1 (5, 1) and pos2 (2, 4)
                    // become start (2, 4) and end (5, 1), and the loops cover x 2..5 and y 1..4,
                    // which is 16 cells.
                    if (start.x > end.x)
                    {
                        int temp1 = start.x;
                        start.x = end.x;
                        end.x = temp1;
                    }
                    if (start.y < end.y)
                    {
                        int temp2 = start.y;
                        start.y = end.y;
                        end.y = temp2;
                    }

                    // Both bounds are inclusive, so an area where pos1 equals pos2 still damages
                    // one block.
                    for (int x = start.x; x <= end.x; x++)
                    {
                        for (int y = end.y; y <= start.y; y++)
                        {
                            ChunkBlock cell2 = Region.Instance.GetChunkBlock(x, y);
                            cell2.chunk.DamageBlock((byte)actions[i].value1, cell2.x, cell2.y, 1, false, false, true);
                        }
                    }
                    break;
                case EventAction.ActionType.StartDialogue:
                    // value4 is optional and the last argument defaults to true when it is null;
                    // value3 must be present as a bool.
                    GameManager.Instance.Dialogue.Start((string)actions[i].value1, (string)actions[i].value2, (bool)actions[i].value3, actions[i].value4 != null ? (bool)actions[i].value4 : true);
                    break;
                case EventAction.ActionType.Speak:
                    var speaker = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (speaker != null)
                    {
                        var dialogueController = speaker.DialogueController;
                        if (dialogueController != null)
                        {
                            // The spoken text comes from LanguageManager under the key "speech."
                            // followed by value2.
                            dialogueController.Speak(LanguageManager.Instance.GetString($"speech.{(string)actions[i].value2}"));
                        }
                        else
                        {
                            // A missing dialogue controller only logs a warning, and the sequence
                            // goes on.
                            Debug.LogWarning($"Speak not executed: Actor {actions[i].value1} doesn't have a dialogue controller.");
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"Speak not executed: Actor {actions[i].value1} not found.");
                        // Setting i to the length ends the for loop after this action, so a
                        // missing speaker skips every remaining action. The Dialogue.Wait reset at
                        // the end still runs.
                        i = actions.Length;
                    }
                    break;
                case EventAction.ActionType.SetAllowConversation:
                    var actor = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (actor != null)
                    {
                        var dialogueController = actor.DialogueController;
                        if (dialogueController != null)
                        {
                            // value2 sets whether conversation is allowed, and the name label is
                            // refreshed at once to match.
                            dialogueController.allowConversation = (bool)actions[i].value2;
                            dialogueController.UpdateNameLabel();
                        }
                    }
                    break;
                case EventAction.ActionType.SetBehavior:
                    var entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        // value3 is stored as a byte and converted through it to AIBehavior.
                        entity.Behavior = (AIBehavior)(byte)actions[i].value3;
                    }
                    break;
                case EventAction.ActionType.Walk:
                    {
                        entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                        if (entity != null)
                        {
                            // When value3 is true, the group pauses after this action until the
                            // walker's input raises EndAction. ContinueExecuting then clears
                            // stopExecution. The handler is subscribed before WalkTo runs, so an
                            // EndAction raised during WalkTo still releases the pause.
                            if ((bool)actions[i].value3)
                            {
                                stopExecution = true;
                                entity.Input.EndAction += ContinueExecuting;
                            }
                            // value2 is passed through as WalkTo's second argument.
                            entity.Input.WalkTo(actions[i].pos1 + root, (bool)actions[i].value2);
                        }
                        break;
                    }
                case EventAction.ActionType.Follow:
                    {
                        var walker = GameManager.Instance.GetEntity((string)actions[i].value1);
                        // Only inputs of type BaseMobAI can follow; other inputs and missing
                        // entities are skipped. Follow points FollowTarget at the player's entity,
                        // and Unfollow below clears it.
                        if(walker != null && walker.Input is EntityManager.BaseMobAI)
                        {
                            (walker.Input as EntityManager.BaseMobAI).FollowTarget = GameManager.Instance.player.Entity;
                        }
                        break;
                    }
                case EventAction.ActionType.Unfollow:
                    {
                        var walker = GameManager.Instance.GetEntity((string)actions[i].value1);
                        if(walker != null && walker.Input is EntityManager.BaseMobAI)
                        {
                            (walker.Input as EntityManager.BaseMobAI).FollowTarget = null;
                        }
                        break;
                    }
                case EventAction.ActionType.Teleport:
                    var teleportee = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if(teleportee != null)
                    {
                        // Scales the root-shifted grid position by 0.5 into a world position; for
                        // example, (12, 23) becomes (6, 11.5). PlaySound uses the same scaling.
                        teleportee.SetPosition((actions[i].pos1 + root) * 0.5f);
                    }
                    break;
                case EventAction.ActionType.ActivateEntity:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        entity.ActivateEntity();
                    }
                    break;
                case EventAction.ActionType.SetProtection:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        entity.SetProtection((bool)actions[i].value2);
                    }
                    break;
                case EventAction.ActionType.SetAggressiveness:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        entity.SetAggressive((bool)actions[i].value2);
                    }
                    break;
                case EventAction.ActionType.SetTarget:
                    var attacker = GameManager.Instance.GetEntity((string)actions[i].value1);
                    var target = GameManager.Instance.GetEntity((string)actions[i].value2);
                    if (attacker != null && target != null)
                    {
                        attacker.SetTarget(target);
                    }
                    break;
                case EventAction.ActionType.PlayAnimation:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        // The entity stays in the Acting state while the animation plays and
                        // returns to Normal after any wait.
                        entity.CurrentState = EntityManager.Entity.State.Acting;
                        // value2 is either a plain animation name or a comma list "name, loop,
                        // stackLoopEnd[, duration]". The parts are trimmed, and loop and
                        // stackLoopEnd are true only for the exact text "true". For example,
                        // "attack, true, false, 1.5" gives name attack, loop true, stackLoopEnd
                        // false and duration 1.5.
                        if (((string)actions[i].value2).Contains(",")) // Check if there's extra info
                        {
                            string[] details = ((string)actions[i].value2).Split(',');
                            for (int d = 0; d < details.Length; d++)
                            {
                                details[d] = details[d].Trim();
                            }

                            bool loop = (details[1] == "true");
                            bool stackLoopEndAnimation = false;
                            if (details.Length >= 3)
                            {
                                stackLoopEndAnimation = (details[2] == "true");
                            }

                            float duration = 0f;
                            if (details.Length >= 4)
                            {
                                // Parsed with the invariant culture, so the decimal separator is a
                                // dot whatever the system locale. Text that is not a number makes
                                // float.Parse throw, which ends the coroutine.
                                duration = float.Parse(details[3], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);
                                entity.SpineBridge.PlayAnimation(details[0], loop, stackLoopEndAnimation, duration);
                            }
                            else
                            {
                                // With no explicit duration, the wait time is whatever
                                // PlayAnimation returns.
                                duration = entity.SpineBridge.PlayAnimation(details[0], loop, stackLoopEndAnimation);
                            }

                            // Wait if chosen
                            if ((bool)actions[i].value3)
                            {
                                yield return new WaitForSeconds(duration);
                            }
                        }
                        else
                        {
                            string animation = ((string)actions[i].value2);
                            // The single word "remove" clears the animation without waiting. Any
                            // other plain name always waits for its returned length, because
                            // value3 is read only for the comma form.
                            if (animation == "remove")
                            {
                                entity.SpineBridge.RemoveAnimation();
                            }
                            else
                            {
                                float animationTime = entity.SpineBridge.PlayAnimation(animation);
                                yield return new WaitForSeconds(animationTime);
                            }
                        }
                        entity.CurrentState = EntityManager.Entity.State.Normal;
                    }
                    break;
                case EventAction.ActionType.EntityFadeIn:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        entity.SpineBridge.FadeToOpaque();
                    }
                    break;
                case EventAction.ActionType.EntityFadeOut:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        entity.SpineBridge.FadeToTransparent();
                    }
                    break;
                case EventAction.ActionType.CameraFadeIn:
                    GameManager.Instance.ScreenFadeIn();
                    break;
                case EventAction.ActionType.CameraFadeOut:
                    GameManager.Instance.ScreenFadeOut();
                    break;
                case EventAction.ActionType.CameraSetDark:
                    // Waits one frame before darkening the screen.
                    yield return null;
                    GameManager.Instance.ScreenSetDark();
                    break;
                case EventAction.ActionType.SetInteractable:
                    BlockItemMarked registered3 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                    if (registered3.worldItem != null)
                    {
                        registered3.worldItem.AllowInteraction = (bool)actions[i].value2;
                    }
                    break;
                case EventAction.ActionType.SetLocked:
                    BlockItemMarked registered4 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                    // Locking needs the world item's lockable part, and SetPermission below needs
                    // permissible. Either action is skipped when that part is null.
                    if (registered4.worldItem != null && registered4.worldItem.lockable != null)
                    {
                        registered4.worldItem.lockable.Locked = (bool)actions[i].value2;
                    }
                    break;
                case EventAction.ActionType.SetPermission:
                    BlockItemMarked registered6 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                    if (registered6.worldItem != null && registered6.worldItem.permissible != null)
                    {
                        registered6.worldItem.permissible.Permission = (bool)actions[i].value2;
                    }
                    break;
                case EventAction.ActionType.InteractWithObject:
                    var interactee = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (interactee != null)
                    {
                        BlockItemMarked registered5 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                        // The entity named by value1 interacts with the item at pos1, but only
                        // when the item exists and reports IsInteractable.
                        if (registered5.worldItem != null && registered5.worldItem.IsInteractable)
                        {
                            registered5.worldItem.Interact(interactee);
                        }
                    }
                    break;
                case EventAction.ActionType.PlaySound:
                    SFX sfx = AudioManager.Instance.Spawn((string)actions[i].value1, (actions[i].pos1 + root) * 0.5f, true);
                    if(sfx != null)
                    {
                        float delay = (float)actions[i].value2;
                        // value2 is a delay in seconds; zero or less plays the sound at once.
                        if(delay <= 0)
                        {
                            sfx.Play();
                        }
                        else
                        {
                            sfx.PlayDelayed(delay);
                        }
                    }
                    break;
                case EventAction.ActionType.SetMusic:
                    string songID = ((string)actions[i].value1);
                    // value1 is the song ID, and the music always uses the Normal audio snapshot.
                    AudioManager.Instance.PlayMusic(songID, Map.AudioSnapshot.Normal, true);
                    break;
                case EventAction.ActionType.SetAmbient:
                    string ambientID = ((string)actions[i].value1);
                    AudioManager.Instance.PlayAmbient(ambientID);
                    break;
                case EventAction.ActionType.SetZoom:
                    GameManager.Instance.Zoom.CurrentSize = (float)actions[i].value1;
                    break;
                case EventAction.ActionType.MoveCamera:
                    // The camera target is the root-shifted grid position, with no 0.5 scaling
                    // here as there is in Teleport. value1 is passed as the second argument.
                    GameManager.Instance.CamTrack.MoveTo(actions[i].pos1 + root, (float)actions[i].value1);
                    break;
                case EventAction.ActionType.FollowCamera:
                    GameManager.Instance.CamTrack.SetTarget((string)actions[i].value1);
                    break;
                case EventAction.ActionType.FreeCamera:
                    GameManager.Instance.CamTrack.FreeCam();
                    break;
                case EventAction.ActionType.SetString:
                    GameManager.Instance.player.SetString((string)actions[i].value1, (string)actions[i].value2);
                    break;
                case EventAction.ActionType.SetInt:
                    // operatorType says how value2 is applied to the stored int. Divide uses
                    // integer division, which truncates toward zero: 7 / 2 stores 3. A value2 of 0
                    // throws DivideByZeroException.
                    switch (actions[i].operatorType)
                    {
                        case EventAction.OperatorType.Assign:
                            GameManager.Instance.player.SetInt((string)actions[i].value1, (int)actions[i].value2);
                            break;
                        case EventAction.OperatorType.Add:
                            GameManager.Instance.player.SetInt((string)actions[i].value1, (GameManager.Instance.player.GetInt((string)actions[i].value1) + (int)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Subtract:
                            GameManager.Instance.player.SetInt((string)actions[i].value1, (GameManager.Instance.player.GetInt((string)actions[i].value1) - (int)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Multiply:
                            GameManager.Instance.player.SetInt((string)actions[i].value1, (GameManager.Instance.player.GetInt((string)actions[i].value1) * (int)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Divide:
                            GameManager.Instance.player.SetInt((string)actions[i].value1, (GameManager.Instance.player.GetInt((string)actions[i].value1) / (int)actions[i].value2));
                            break;
                    }
                    break;
                case EventAction.ActionType.SetFloat:
                    // These are the same operators for floats; dividing by 0 gives infinity or NaN
                    // instead of throwing.
                    switch (actions[i].operatorType)
                    {
                        case EventAction.OperatorType.Assign:
                            GameManager.Instance.player.SetFloat((string)actions[i].value1, (float)actions[i].value2);
                            break;
                        case EventAction.OperatorType.Add:
                            GameManager.Instance.player.SetFloat((string)actions[i].value1, (GameManager.Instance.player.GetFloat((string)actions[i].value1) + (float)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Subtract:
                            GameManager.Instance.player.SetFloat((string)actions[i].value1, (GameManager.Instance.player.GetFloat((string)actions[i].value1) - (float)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Multiply:
                            GameManager.Instance.player.SetFloat((string)actions[i].value1, (GameManager.Instance.player.GetFloat((string)actions[i].value1) * (float)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Divide:
                            GameManager.Instance.player.SetFloat((string)actions[i].value1, (GameManager.Instance.player.GetFloat((string)actions[i].value1) / (float)actions[i].value2));
                            break;
                    }
                    break;
                case EventAction.ActionType.SetBool:
                    GameManager.Instance.player.SetBool((string)actions[i].value1, (bool)actions[i].value2);
                    break;
                case EventAction.ActionType.SetTime:
                    // Only Assign, Add and Subtract are handled, so Multiply or Divide leave the
                    // time unchanged. Assign goes through SetTime, while Add and Subtract write
                    // the adjusted GetTime value through SetTimePure.
                    switch (actions[i].operatorType)
                    {
                        case EventAction.OperatorType.Assign:
                            GameManager.Instance.player.SetTime((string)actions[i].value1, (float)actions[i].value2);
                            break;
                        case EventAction.OperatorType.Add:
                            GameManager.Instance.player.SetTimePure((string)actions[i].value1, (GameManager.Instance.player.GetTime((string)actions[i].value1) + (float)actions[i].value2));
                            break;
                        case EventAction.OperatorType.Subtract:
                            GameManager.Instance.player.SetTimePure((string)actions[i].value1, (GameManager.Instance.player.GetTime((string)actions[i].value1) - (float)actions[i].value2));
                            break;
                    }
                    break;
                case EventAction.ActionType.CutsceneMode:
                    // value3 is applied both when cutscene mode is entered and when it is left.
                    // value2 true switches to Cutscene with cameraMode on; false switches back to
                    // Playing with it off.
                    GameManager.Instance.hidePlayerOnCameraMode = (bool)actions[i].value3;
                    if ((bool)actions[i].value2)
                    {
                        GameManager.Instance.State = GameState.Cutscene;
                        GameManager.Instance.cameraMode = true;
                    }
                    else
                    {
                        GameManager.Instance.State = GameState.Playing;
                        GameManager.Instance.cameraMode = false;
                    }
                    break;
                case EventAction.ActionType.SpawnItem:
                    Vector2i dPos = actions[i].pos1 + root;
                    ChunkBlock cell7 = Region.Instance.GetChunkBlock(dPos.x, dPos.y);
                    // Only items of type Misc can be spawned, and an ID that does not resolve to
                    // one is skipped. value3 is a byte converted through int to SideDirection.
                    Misc miscItem = ItemDatabase.Instance.GetItem<Misc>((string)actions[i].value1);
                    if (miscItem != null)
                    {
                        cell7.chunk.SetItem(cell7.x, cell7.y, miscItem, true, (SideDirection)(int)(byte)actions[i].value3);
                    }
                    break;
                case EventAction.ActionType.DespawnItem:
                    Vector2i dPos2 = actions[i].pos1 + root;
                    ChunkBlock cell8 = Region.Instance.GetChunkBlock(dPos2.x, dPos2.y);
                    // Clears the item at the root-shifted cell.
                    cell8.chunk.RemoveItem(cell8.x, cell8.y);
                    break;
                case EventAction.ActionType.SetClock:
                    string time = (string)actions[i].value1;
                    // Expects "hours:minutes" with exactly two integer parts; for example, "18:30"
                    // calls SetSunTime(18, 30). Any other form, or text with no colon, is skipped
                    // with no change. The numbers are not range-checked here.
                    if (time.Contains(":"))
                    {
                        var parts = time.Split(':');
                        if (parts.Length != 2) break; //Format or input not valid.
                        if (!int.TryParse(parts[0], out int hours)) break;
                        if (!int.TryParse(parts[1], out int minutes)) break;

                        TimeManager.Instance.SetSunTime(hours, minutes);
                    }
                    break;
                case EventAction.ActionType.LookAt:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        // Stops the entity before turning it. Facing is -1 for left and 1 for
                        // right. For Player, the entity faces left only when the player is
                        // strictly to its left, so an equal x faces right.
                        entity.Velocity = Vector2.zero;
                        switch ((LookDirection)(byte)actions[i].value3)
                        {
                            case LookDirection.Left:
                                entity.FacingDirection = -1;
                                break;
                            case LookDirection.Right:
                                entity.FacingDirection = 1;
                                break;
                            case LookDirection.Player:
                                if (GameManager.Instance.player.transform.position.x < entity.transform.position.x)
                                {
                                    entity.FacingDirection = -1;
                                }
                                else
                                {
                                    entity.FacingDirection = 1;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // A missing entity is logged here, unlike in most other entity actions.
                        Debug.LogWarning("Entity not found on Look At Action: " + (string)actions[i].value1);
                    }
                    break;
                case EventAction.ActionType.SetUI:
                    if ((bool)actions[i].value2)
                    {
                        GameManager.Instance.EnableUI();
                    }
                    else
                    {
                        GameManager.Instance.DisableUI();
                    }
                    break;
                case EventAction.ActionType.AddToContainer:
                    {
                        // The item ID in value1 must resolve and the block at pos1 must hold a
                        // container; value2 is the count. RemoveFromContainer below has the same
                        // checks.
                        Item extractedItem = ItemDatabase.Instance.GetItem((string)actions[i].value1);
                        if (extractedItem == null) break;
                        BlockItemMarked registered9 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                        if (registered9.worldItem != null && registered9.worldItem.IsContainer)
                        {
                            registered9.worldItem.container.AddItem(extractedItem, (int)actions[i].value2);
                        }
                        break;
                    }
                case EventAction.ActionType.RemoveFromContainer:
                    {
                        Item extractedItem = ItemDatabase.Instance.GetItem((string)actions[i].value1);
                        if (extractedItem == null) break;
                        BlockItemMarked registered10 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                        if (registered10.worldItem != null && registered10.worldItem.IsContainer)
                        {
                            registered10.worldItem.container.RemoveItem(extractedItem, (int)actions[i].value2);
                        }
                        break;
                    }
                case EventAction.ActionType.ClearContainer:
                    {
                        BlockItemMarked registered10 = Region.Instance.GetRegisteredBlock(actions[i].pos1 + root);
                        if (registered10.worldItem != null && registered10.worldItem.IsContainer)
                        {
                            registered10.worldItem.container.ClearContainer();
                        }
                        break;
                    }
                case EventAction.ActionType.CameraShake:
                    GameManager.Instance.CamTrack.ShakeAction();
                    break;
                case EventAction.ActionType.Loop:
                    // value1 is a 1-based action number. i is set to number - 2 because the for
                    // loop's increment comes next: number 3 gives i = 1, so the next action run is
                    // actions[2], the third. Numbers outside 1..Length are ignored and execution
                    // continues. The frame yield stops a backward loop with no other waits from
                    // running forever inside one frame.
                    int number = (int)actions[i].value1;
                    if (number >= 1 && number <= actions.Length)
                    {
                        i = number - 2;
                    }
                    yield return null; //Yield to avoid locking up.
                    break;
                case EventAction.ActionType.UpdatePlayerEquip:
                    MenuManager.Instance.ItemChanged();
                    break;
                case EventAction.ActionType.SetEquip:
                    entity = GameManager.Instance.GetEntity((string)actions[i].value1);
                    if (entity != null)
                    {
                        var item = ItemDatabase.Instance.GetItem((string)actions[i].value2);
                        EquipSlot slot = (EquipSlot)(byte)actions[i].value3;
                        // The player takes only MainHand and SecondaryHand, each wrapped in a new
                        // stack from the inventory; other slots are ignored for the player.
                        if (entity.transform.CompareTag("Player"))
                        {
                            switch (slot)
                            {
                                case EquipSlot.MainHand:
                                    entity.Hands.MainHand = MenuManager.Instance.inventory.CreateItemStack(item);
                                    break;
                                case EquipSlot.SecondaryHand:
                                    entity.Hands.SecondaryHand = MenuManager.Instance.inventory.CreateItemStack(item);
                                    break;
                            }
                        }
                        else
                        {
                            // Other entities are treated as NPCs. Hand slots take the item as it
                            // is. Armour slots take it only if it is Armor of the matching type
                            // and are cleared otherwise, so chest armour given for Head empties
                            // the head slot. Each armour change is followed by UpdateArmor.
                            var npc = entity.GetComponent<EntityManager.NPC>();
                            switch (slot)
                            {
                                case EquipSlot.MainHand:
                                    npc.NpcData.mainHand = item;
                                    npc.EquipMainHand();
                                    break;
                                case EquipSlot.SecondaryHand:
                                    npc.NpcData.secondHand = item;
                                    npc.EquipSecondaryHand();
                                    break;
                                case EquipSlot.Head:
                                    if (item != null && item is Armor && (item as Armor).armorType == ArmorType.Head)
                                    {
                                        npc.NpcData.headEquip = item as Armor;
                                    }
                                    else
                                    {
                                        npc.NpcData.headEquip = null;
                                    }
                                    npc.UpdateArmor();
                                    break;
                                case EquipSlot.Chest:
                                    if (item != null && item is Armor && (item as Armor).armorType == ArmorType.Chest)
                                    {
                                        npc.NpcData.chestEquip = item as Armor;
                                    }
                                    else
                                    {
                                        npc.NpcData.chestEquip = null;
                                    }
                                    npc.UpdateArmor();
                                    break;
                                case EquipSlot.Pants:
                                    if (item != null && item is Armor && (item as Armor).armorType == ArmorType.Pants)
                                    {
                                        npc.NpcData.pantsEquip = item as Armor;
                                    }
                                    else
                                    {
                                        npc.NpcData.pantsEquip = null;
                                    }
                                    npc.UpdateArmor();
                                    break;
                                case EquipSlot.Back:
                                    if (item != null && item is Armor && (item as Armor).armorType == ArmorType.Back)
                                    {
                                        npc.NpcData.backEquip = item as Armor;
                                    }
                                    else
                                    {
                                        npc.NpcData.backEquip = null;
                                    }
                                    npc.UpdateArmor();
                                    break;
                            }
                        }
                    }
                    break;
                case EventAction.ActionType.SetCheckpoint:
                    // A checkpoint name that is not found removes the player's current checkpoint
                    // instead of leaving it in place.
                    var checkpoint = Region.Instance.GetCheckpoint((string)actions[i].value1);
                    if (checkpoint != null)
                    {
                        GameManager.Instance.player.SetCheckpoint(checkpoint);
                    }
                    else
                    {
                        GameManager.Instance.player.RemoveCheckpoint();
                    }
                    break;
            }

            // Checked after every action, not only Walk. While the flag is set, the coroutine
            // resumes once per frame and moves on only after ContinueExecuting clears it.
            while (stopExecution)
            {
                yield return null;
            }
        }

        if (inDialogue)
        {
            // Reached only when the loop finishes normally; if the coroutine is stopped or throws
            // first, Wait stays true.
            GameManager.Instance.Dialogue.Wait = false;
        }
    }

    /// <summary>
    /// Its signature matches the EndAction handler, so Walk can subscribe it. It ignores the input
    /// and only releases the pause.
    /// </summary>
    private void ContinueExecuting(EntityManager.BaseInput input)
    {
        stopExecution = false;
    }

    public void SaveToStream(BinaryWriter writer)
    {
        // Field order must match LoadFromStream exactly: version byte, name, root x and y as
        // Int32, action count, then each action.
        writer.Write(version);

        // A null name is written as an empty string, since BinaryWriter.Write(string) rejects
        // null; it then reads back as "".
        writer.Write(string.IsNullOrEmpty(name) ? "" : name);
        writer.Write(root.x);
        writer.Write(root.y);

        writer.Write(actions.Length);
        for (int i = 0; i < actions.Length; i++)
        {
            actions[i].SaveToStream(writer);
        }
    }

    public static EventActionGroup LoadFromStream(BinaryReader reader)
    {
        // This local hides the constant. The stored byte, not the current version, goes to every
        // EventAction.LoadFromStream call.
        byte version = reader.ReadByte();

        EventActionGroup group = new EventActionGroup();

        group.name = reader.ReadString();
        group.root.x = reader.ReadInt32(); 
        group.root.y = reader.ReadInt32();

        // The stored count sizes the array directly, so a count of 0 gives a group with no
        // actions.
        group.actions = new EventAction[reader.ReadInt32()];
        for(int i = 0; i < group.actions.Length; i++)
        {
            group.actions[i] = EventAction.LoadFromStream(reader, version);
        }

        return group;
    }

    public void EndedAction(EntityManager.BaseInput input)
    {
        // Removes itself from the input's EndAction, so once subscribed it runs a single time and
        // then detaches.
        input.EndAction -= EndedAction;
    }
}
