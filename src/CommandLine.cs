/*
 * Runs an in-game text console. Activate shows the canvas, focuses the input field and switches
 * the game state from Playing to Menu, and a per-frame coroutine then polls Escape, Enter and the
 * arrow keys until Deactivate restores Playing. Enter sends the trimmed line to ExecuteCommand,
 * which records it in a history list, splits it on spaces and dispatches on the first word. Most
 * commands act only while GameManager's AdminMode is set, and every path through ExecuteCommand
 * ends by closing the console. Up and Down walk the history through a shared index and keep the
 * unsent line in currentCommand, while a flag defers the caret move to LateUpdate.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Nothing in this class assigns inputField or canvas, so both must be set from outside, such as in
/// the Inspector, before Activate is called.
/// </summary>
public class CommandLine : MonoBehaviour
{

    /// <summary>
    /// Source of the command text; UpCommand, DownCommand and TextDelay also write into it.
    /// </summary>
    public TMP_InputField inputField;
    /// <summary>
    /// Visibility is switched through canvas.enabled alone, while this component keeps running so
    /// its coroutines and LateUpdate still work.
    /// </summary>
    public Canvas canvas;

    /// <summary>
    /// Blocks a second activation, which would start another Refresh coroutine and handle every key
    /// press twice.
    /// </summary>
    bool active = false;
    /// <summary>
    /// Browsing position in lastCommands, from 0 up to lastCommands.Count, where Count means the
    /// fresh line being typed rather than a stored entry.
    /// </summary>
    private int index;
    /// <summary>
    /// Holds the line that was being typed when browsing started, so DownCommand can restore it
    /// after stepping past the newest entry.
    /// </summary>
    private string currentCommand;

    /// <summary>
    /// Command history, oldest first, with no empty entries and no entry equal to the one just
    /// before it; nothing here limits its length.
    /// </summary>
    List<string> lastCommands = new List<string>();

    /// <summary>
    /// Opens the console with an empty line.
    /// </summary>
    public void Activate()
    {
        Activate("");
    }

    /// <summary>
    /// Opens the console prefilled with text, for example Activate("/warp ") leaves that text in
    /// the field with the caret after it; the call does nothing unless the console is closed and
    /// the game state is Playing.
    /// </summary>
    public void Activate(string text)
    {
        if (!active && GameManager.Instance.State == GameState.Playing)
        {
            active = true;
            // Moving the state to Menu here is paired with Deactivate setting it back to Playing,
            // and the Playing check above stops a second call from reopening the console while it
            // is open.
            GameManager.Instance.State = GameState.Menu;
            canvas.enabled = true;
            // StartCoroutine runs Refresh up to its first yield straight away, so keys are checked
            // in this frame too and then once per frame.
            StartCoroutine(Refresh());
            inputField.ActivateInputField();
            inputField.Select();
            // The prefill is applied a frame later, after the activation and selection calls
            // above.
            StartCoroutine(TextDelay(text));
        }
    }

    /// <summary>
    /// Waits one frame, then writes the text and moves the caret to its end; the false argument
    /// moves the caret without extending a selection.
    /// </summary>
    IEnumerator TextDelay(string text)
    {
        yield return null;
        inputField.text = text;
        inputField.MoveTextEnd(false);
    }

    /// <summary>
    /// Loops until Deactivate stops it with StopAllCoroutines. The else-if chain handles at most
    /// one key per frame, with priority Escape, then Enter, then Up, then Down.
    /// </summary>
    IEnumerator Refresh()
    {
        while (true)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Deactivate();
            }
            else if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                // Both the main and the keypad Enter key submit; ExecuteCommand closes the console
                // itself once it finishes.
                ExecuteCommand();
            }
            else if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // Up steps back toward older entries in the history.
                UpCommand();

            }
            else if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                // Down steps forward toward newer entries and finally back to the draft line.
                DownCommand();

            }
            yield return null;
        }
    }

    /// <summary>
    /// Closes the console and always sets the state to Playing, even if the console was not open.
    /// It leaves index and currentCommand as they are, so after an Escape the next Up continues
    /// from the old browsing position.
    /// </summary>
    public void Deactivate()
    {
        active = false;
        // Stopping every coroutine ends Refresh and also any TextDelay still waiting, so a console
        // closed in the same frame it opened is not prefilled later.
        StopAllCoroutines();
        inputField.text = "";
        canvas.enabled = false;
        // Clearing the EventSystem selection takes focus away from the input field, so later key
        // presses no longer go into it.
        EventSystem.current.SetSelectedGameObject(null);
        GameManager.Instance.State = GameState.Playing;
    }

    /// <summary>
    /// Records a command and resets browsing to the fresh line. With history ["/fps on"], sending
    /// "/fps on" again adds nothing, but "/ui off" followed by "/fps on" gives three entries. index
    /// is reset even when nothing is added.
    /// </summary>
    private void AddLastCommand(string command)
    {
        if(!string.IsNullOrEmpty(command))
        {
            if (lastCommands.Count == 0 || lastCommands[lastCommands.Count-1] != command)
            {
                lastCommands.Add(command);
            }
        }
        index = lastCommands.Count;
    }

    /// <summary>
    /// Shows the next older entry. With history ["a", "b"] and index 2, the first Up saves the
    /// draft and shows "b" (index 1), the second shows "a" (index 0), and a third does nothing.
    /// </summary>
    private void UpCommand()
    {
        if(index == 0)
        {
            return;
        }
        // The draft is saved only when leaving the fresh line, so moving up and down inside the
        // history never overwrites it.
        if(index == lastCommands.Count)
        {
            currentCommand = inputField.text;
        }
        index--;
        inputField.text = lastCommands[index];
        // The caret move waits for LateUpdate in this same frame.
        moveToEnd = true;
    }

    /// <summary>
    /// Does nothing on the fresh line. From index 0 in ["a", "b"], Down shows "b", and the next
    /// Down reaches index 2 and puts the saved draft back.
    /// </summary>
    private void DownCommand()
    {
        if(index == lastCommands.Count)
        {
            return;
        }
        index++;
        // Stepping onto Count means leaving the history, so the draft from currentCommand is shown
        // instead of an entry.
        if(index == lastCommands.Count)
        {
            inputField.text = currentCommand;
        } else
        {
            inputField.text = lastCommands[index];
        }
        moveToEnd = true;
    }

    /// <summary>
    /// Set by UpCommand and DownCommand and cleared by LateUpdate after it is used.
    /// </summary>
    private bool moveToEnd;

    /// <summary>
    /// LateUpdate runs after Update and after coroutines resume from yield return null in the same
    /// frame, so the caret moves after Refresh has replaced the text.
    /// </summary>
    private void LateUpdate()
    {
        if(moveToEnd)
        {
            moveToEnd = false;
            inputField.MoveTextEnd(false);
        }
    }

    /// <summary>
    /// Parses and runs one console line, then always closes the console. Input that fails a check,
    /// or an unknown command, only closes the console and shows no message.
    /// </summary>
    private void ExecuteCommand()
    {
        // Only leading and trailing whitespace is removed, so the history stores and compares the
        // trimmed form.
        string command = inputField.text.Trim();
        AddLastCommand(command);
        // Splits on each single space, so "/fps  on" with two spaces gives ["/fps", "", "on"].
        // There args[1] is empty and matches neither on nor off.
        string[] args = command.Split(' ');
        if (args.Length == 0)
        {
            Deactivate();
            return;
        }
        string commands = args[0];
        // The switch compares the command word exactly and with case, so "/FPS on" matches no
        // case. Arguments such as on and off are compared ignoring case, so "/fps ON" works.
        switch (commands)
        {
            // Not gated by AdminMode, since it is the switch that every gated command below
            // checks. Any argument other than on or off is ignored.
            case "/admin":
                if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.AdminMode = true;
                    MessageManager.Instance.AddMessage("Admin mode On");
                }
                else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.AdminMode = false;
                    MessageManager.Instance.AddMessage("Admin mode Off");
                }
                break;
            // Not gated by AdminMode; it forwards to GameManager's UI toggles.
            case "/ui":
                if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.EnableUI();
                }
                else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.DisableUI();
                }
                break;
            // Not gated by AdminMode either.
            case "/fps":
                if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.ShowFps();
                }
                else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.HideFps();
                }
                break;
            case "/forceOldKuda":
                if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Writes the same player bool that "/setbool forceOldKuda true" would write;
                    // only the message differs.
                    GameManager.Instance.player.SetBool("forceOldKuda", true);
                    MessageManager.Instance.AddMessage("Old Kuda Forced On");
                }
                else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                {
                    GameManager.Instance.player.SetBool("forceOldKuda", false);
                    MessageManager.Instance.AddMessage("Old Kuda Forced Off");
                }
                break;
            // The branches are tried in order: "map left|right", then two integers, then a map
            // file name, then a name starting with "#". A line such as "/warp 10 20" always takes
            // the coordinate branch, even if a map file named 10 exists.
            case "/warp":
                if (GameManager.Instance.AdminMode)
                {
                    // If the second word is "map", the later branches are skipped, so "/warp map
                    // up" does nothing.
                    if (args.Length == 3 && args[1].Equals("map", System.StringComparison.OrdinalIgnoreCase))
                    {
                        if (args[2].Equals("left", System.StringComparison.OrdinalIgnoreCase)
                            || args[2].Equals("right", System.StringComparison.OrdinalIgnoreCase))
                        {
                            GameManager.Instance.player.regionID = "WorldMap";
                            // The start point combines the current region and the side; in region
                            // "A", "/warp map left" sets startID to "A@left".
                            GameManager.Instance.player.startID = Region.Instance.RegionID + "@" + args[2];
                            GameManager.Instance.SaveAndQuit("WorldMap");
                        }
                    }
                    else if (args.Length == 3 && int.TryParse(args[1], out int x) && int.TryParse(args[2], out int y))
                    {
                        // Clamps the typed values, then halves them with integer division. With
                        // width 400, "/warp 500 50" makes x 333 and y 100, which become 166 and
                        // 50.
                        x = Mathf.Clamp(x, 67, Region.Instance.width - 64 - 3);
                        y = Mathf.Clamp(y, 100, Region.Instance.height);
                        x /= 2;
                        y /= 2;
                        // Keeps the player's current z, so only the x and y position changes.
                        GameManager.Instance.player.Entity.SetPosition(new Vector3(x, y, GameManager.Instance.player.transform.position.z));
                        // The camera is snapped to the player so it does not have to travel from
                        // the old spot.
                        GameManager.Instance.CamTrack.SetToPlayerPosition();
                    }
                    else if (args.Length == 3 && File.Exists(Application.streamingAssetsPath + "/Maps/" + args[1] + ".roam"))
                    {
                        // Matches only when Maps/<name>.roam exists under the streaming assets
                        // path; the third word is used as the start ID as given.
                        GameManager.Instance.player.regionID = args[1];
                        GameManager.Instance.player.startID = args[2];
                        GameManager.Instance.SaveAndQuit("Region");
                    }
                    else if(args.Length == 3 && args[1].StartsWith("#"))
                    {
                        // For "#" names the region file is searched without the "#": "/warp #abc
                        // s" checks Regions/abc.rf under the save's folder and passes "Region" if
                        // it exists, otherwise "RegionGenerator".
                        GameManager.Instance.player.regionID = args[1];
                        GameManager.Instance.player.startID = args[2];
                        // Stores the save name and the target region in PlayerPrefs before
                        // SaveAndQuit is called.
                        PlayerPrefs.SetString("saveName", GameManager.Instance.SaveName);
                        PlayerPrefs.SetString("region", args[1]);
                        if (File.Exists(LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Regions/" + args[1].Substring(1) + ".rf"))
                        {
                            GameManager.Instance.SaveAndQuit("Region");
                        } else
                        {
                            GameManager.Instance.SaveAndQuit("RegionGenerator");
                        }
                    }
                }
                break;
            case "/additem":
                if (GameManager.Instance.AdminMode)
                {
                    // Stays null when no argument is given or the lookup finds nothing, and in
                    // both cases the command does nothing.
                    Item item = null;
                    if (args.Length >= 2)
                    {
                        // An all-digit argument is always treated as an item ID and never as a
                        // name.
                        if(int.TryParse(args[1], out int id))
                        {
                            item = ItemDatabase.Instance.GetItem(id);
                        } else
                        {
                            item = ItemDatabase.Instance.GetItem(args[1]);
                        }
                    }
                    if (item != null)
                    {
                        // Non-stackable items always come in a quantity of one, whatever third
                        // word is given.
                        int amount = 1;                        
                        if(args.Length >= 3 && item.stackable)
                        {
                            // A failed parse leaves amount at 0, which the clamp raises to 1.
                            // "5000" becomes 1000 and "abc" becomes 1.
                            int.TryParse(args[2], out amount);
                            amount = Mathf.Clamp(amount, 1, 1000);
                        }
                        // Called with true here, while the bulk commands below pass false.
                        MenuManager.Instance.inventory.AddItem(item, amount, true);
                    }
                }
                break;
            case "/setfood":
                // The parsed value is passed on unchanged, negative numbers included.
                if (GameManager.Instance.AdminMode && args.Length >= 2 && int.TryParse(args[1], out int food))
                {
                    GameManager.Instance.player.entityInfo.SetFood(food);
                }
                break;
            case "/setwater":
                // Same pattern as /setfood, for water.
                if (GameManager.Instance.AdminMode && args.Length >= 2 && int.TryParse(args[1], out int water))
                {
                    GameManager.Instance.player.entityInfo.SetWater(water);
                }
                break;
            case "/removecheckpoint":
                if (GameManager.Instance.AdminMode)
                {
                    // Acts without arguments and always confirms with a message.
                    GameManager.Instance.player.RemoveCheckpoint();
                    MessageManager.Instance.AddMessage("Checkpoint removed");
                }
                break;
            case "/setstring":
                // Exactly three words are required, so a value can never contain a space.
                if (GameManager.Instance.AdminMode && args.Length == 3)
                {
                    GameManager.Instance.player.SetString(args[1], args[2]);
                    MessageManager.Instance.AddMessage("Variable " + args[1] + " set to " + args[2]);
                }
                break;
            case "/getstring":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // A missing variable is shown with the default empty value.
                    MessageManager.Instance.AddMessage(args[1] + " value is " + GameManager.Instance.player.GetString(args[1], ""));
                }
                break;
            case "/setint":
                // A non-numeric value makes the whole command do nothing; the message repeats the
                // raw text rather than the parsed number.
                if (GameManager.Instance.AdminMode && args.Length == 3 && int.TryParse(args[2], out int intValue))
                {
                    GameManager.Instance.player.SetInt(args[1], intValue);
                    MessageManager.Instance.AddMessage("Variable " + args[1] + " set to " + args[2]);
                }
                break;
            case "/getint":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // Missing ints are reported as 0.
                    MessageManager.Instance.AddMessage(args[1] + " value is " + GameManager.Instance.player.GetInt(args[1], 0));
                }
                break;
            case "/setfloat":
                // Same rules as /setint, for floats.
                if (GameManager.Instance.AdminMode && args.Length == 3 && float.TryParse(args[2], out float floatValue))
                {
                    GameManager.Instance.player.SetFloat(args[1], floatValue);
                    MessageManager.Instance.AddMessage("Variable " + args[1] + " set to " + args[2]);
                }
                break;
            case "/getfloat":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // Missing floats are reported as 0.
                    MessageManager.Instance.AddMessage(args[1] + " value is " + GameManager.Instance.player.GetFloat(args[1], 0f));
                }
                break;
            case "/setbool":
                if (GameManager.Instance.AdminMode && args.Length == 3)
                {
                    // Any value other than "true" in any case, such as "yes" or "1", stores false,
                    // and the message shows the stored value rather than the typed word.
                    GameManager.Instance.player.SetBool(args[1], args[2].Equals("true", System.StringComparison.OrdinalIgnoreCase));
                    MessageManager.Instance.AddMessage("Variable " + args[1] + " set to " + (args[2].Equals("true", System.StringComparison.OrdinalIgnoreCase) ? "true" : "false"));
                }
                break;
            case "/getbool":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    MessageManager.Instance.AddMessage(args[1] + " value is " + GameManager.Instance.player.GetBool(args[1], false));
                }
                break;
            case "/settime":
                // The value is parsed as a float and passed to SetTime under the given key.
                if (GameManager.Instance.AdminMode && args.Length == 3 && float.TryParse(args[2], out float doubleValue))
                {
                    GameManager.Instance.player.SetTime(args[1], doubleValue);
                    MessageManager.Instance.AddMessage("Variable " + args[1] + " set to " + args[2]);
                }
                break;
            case "/gettime":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // A time that is not set is reported as double.MaxValue.
                    MessageManager.Instance.AddMessage(args[1] + " value is " + GameManager.Instance.player.GetTime(args[1], double.MaxValue));
                }
                break;
            case "/addquest":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // Takes the quest ID as given and shows no message.
                    GameManager.Instance.player.AddQuest(args[1]);
                }
                break;
            case "/completequest":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // Same shape as /addquest.
                    GameManager.Instance.player.CompleteQuest(args[1]);
                }
                break;
            case "/getqueststage":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // Prints whatever GetQuestStage returns for the ID.
                    MessageManager.Instance.AddMessage(GameManager.Instance.player.GetQuestStage(args[1]));
                }
                break;
            case "/changequeststage":
                if (GameManager.Instance.AdminMode && args.Length == 3)
                {
                    // Checks that the player holds the quest before checking the stage, and sends
                    // a message for each failure.
                    var quest = GameManager.Instance.player.GetQuest(args[1]);
                    if (quest != null)
                    {
                        // "Completed" is accepted even when the quest does not list it as a stage;
                        // this match is exact and case-sensitive.
                        if (quest.Quest.HasStage(args[2]) || args[2] == "Completed")
                        {
                            GameManager.Instance.player.ChangeQuestStage(args[1], args[2]);
                        }
                        else
                        {
                            MessageManager.Instance.AddMessage("Quest " + args[1] + " doesn't have stage " + args[2]);
                        }
                    }
                    else
                    {
                        MessageManager.Instance.AddMessage("Player doesn't have quest " + args[1]);
                    }
                }
                break;
            case "/addtechnology":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // An unknown technology name is ignored silently, and adding one shows no
                    // message.
                    var tech = TechnologyDatabase.Instance.Get(args[1]);
                    if (tech != null)
                    {
                        GameManager.Instance.player.AddTechnology(tech);
                    }
                }
                break;
            case "/removetechnology":
                if (GameManager.Instance.AdminMode && args.Length == 2)
                {
                    // Removal looks the name up in the same database and confirms with a message.
                    var tech = TechnologyDatabase.Instance.Get(args[1]);
                    if (tech != null)
                    {
                        GameManager.Instance.player.RemoveTechnology(tech);
                        MessageManager.Instance.AddMessage("Technology removed");
                    }
                }
                break;
            case "/coordinates":
                // Both this and /temperature need AdminMode, unlike /ui and /fps.
                if (GameManager.Instance.AdminMode)
                {
                    if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                    {
                        GameManager.Instance.ShowExtraInfo();
                    }
                    else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                    {
                        GameManager.Instance.HideExtraInfo();
                    }
                }
                break;
            case "/temperature":
                if (GameManager.Instance.AdminMode)
                {
                    if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                    {
                        GameManager.Instance.ShowTemperature();
                    }
                    else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                    {
                        GameManager.Instance.HideTemperature();
                    }
                }
                break;
            case "/spawn":
                if (GameManager.Instance.AdminMode && args.Length >= 2)
                {
                    // Only the second word is used; extra words are ignored.
                    var entity = EntityManager.EntityDatabase.Instance.Get(args[1]);
                    if (entity != null)
                    {
                        // GetChunkBlock supplies a chunk and block coordinates inside it. The
                        // block coordinates are halved and added to the chunk's position, so block
                        // (3, 5) in a chunk at (16, 32) spawns at (17.5, 34.5).
                        var coords = Region.Instance.GetChunkBlock();
                        var pos = new Vector2(coords.chunk.transform.position.x + coords.x / 2.0f, coords.chunk.transform.position.y + coords.y / 2.0f);
                        var e = Instantiate(entity.prefab, pos, Quaternion.identity);
                        // The spawned instance is linked back to the database entry it came from.
                        e.entityData = entity;
                        if (entity.type == EntityManager.TypeNPC.NormalNPC)
                        {
                            // Only NormalNPC entities get fresh NPCData built from the entry;
                            // other types keep what their prefab provides.
                            e.GetComponent<EntityManager.NPC>().NpcData = new EntityManager.NPCData(entity);
                        }
                    }
                }
                break;
            case "/cameramode":
                if (GameManager.Instance.AdminMode && args.Length == 3)
                {
                    // The sub-commands setSpeed and setAcc match in any case and need a parsable
                    // float, otherwise nothing changes.
                    if (args[1].Equals("setSpeed", System.StringComparison.OrdinalIgnoreCase) && float.TryParse(args[2], out float s))
                    {
                        // Writes straight to the CameraModeController on the player object.
                        GameManager.Instance.player.GetComponent<EntityManager.CameraModeController>().maxSpeed = s;
                        MessageManager.Instance.AddMessage("Camera mode max speed set to " + s);
                    } else if (args[1].Equals("setAcc", System.StringComparison.OrdinalIgnoreCase) && float.TryParse(args[2], out float a))
                    {
                        GameManager.Instance.player.GetComponent<EntityManager.CameraModeController>().acceleration = a;
                        MessageManager.Instance.AddMessage("Camera mode acceleration set to " + a);
                    }
                }
                break;
            case "/cam":
                if (GameManager.Instance.AdminMode && args.Length == 3)
                {
                    if (args[1].Equals("sety", System.StringComparison.OrdinalIgnoreCase) && float.TryParse(args[2], out float y))
                    {
                        // Changes only the y offset of the CameraTrack on Utils.CamMain; only
                        // "sety" is handled.
                        Utils.CamMain.GetComponent<CameraTrack>().offset.y = y;
                        MessageManager.Instance.AddMessage("Camera Y Additional set to " + y);
                    }
                }
                break;
            case "/addallweapons":
                if (GameManager.Instance.AdminMode)
                {
                    // Goes through every database entry and takes the item object from each
                    // entry's Value. Weapons are added once each and ammo 300 at a time, using the
                    // database objects directly, unlike /fullinventory, which creates items
                    // through ItemFactory.
                    foreach(var item in ItemDatabase.Instance.items)
                    {
                        if(item.Value is Weapon)
                        {
                            MenuManager.Instance.inventory.AddItem(item.Value, 1, false);
                        }
                        if (item.Value is Ammo)
                        {
                            MenuManager.Instance.inventory.AddItem(item.Value, 300, false);
                        }
                    }
                }
                break;
            case "/mapname":
                if (GameManager.Instance.AdminMode)
                {
                    // Region.Instance.map being null is what decides the "not in a map" reply.
                    if (Region.Instance.map != null)
                    {
                        MessageManager.Instance.AddMessage("Map name: " + Region.Instance.map.name);
                    }
                    else
                    {
                        MessageManager.Instance.AddMessage("You aren't in a map");
                    }
                }
                break;
            case "/removenation":
                if (GameManager.Instance.AdminMode)
                {
                    // Clears the player's nation name and confirms with a message.
                    GameManager.Instance.player.nationName = "";
                    MessageManager.Instance.AddMessage("Nation removed from player");
                }
                break;
            case "/inspect":
                if (GameManager.Instance.AdminMode)
                {
                    // Turns block inspection on or off through GameManager; it needs AdminMode.
                    if (args.Length >= 2 && args[1].Equals("on", System.StringComparison.OrdinalIgnoreCase))
                    {
                        GameManager.Instance.BlockInspectOn();
                    }
                    else if (args.Length >= 2 && args[1].Equals("off", System.StringComparison.OrdinalIgnoreCase))
                    {
                        GameManager.Instance.BlockInspectOff();
                    }
                }
                break;
            case "/fullinventory":
                if (GameManager.Instance.AdminMode)
                {
                    // tools
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5000), 180, false);
                    // Every line below builds a new item from a fixed ID with
                    // ItemFactory.CreateFromID and adds it with a fixed count; changing the kit
                    // means editing these ID and amount pairs.
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5002), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5217), 1, false);

                    // resources
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(15), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(14), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(13), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(12), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(11), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(10), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(9), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(8), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(7), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(6), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(17), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(19), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(21), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(27), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(28), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(29), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(30), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(31), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(32), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(33), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(34), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(23), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(24), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(25), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(26), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(4), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(3), 500, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(2), 500, false);
                    
                    // water & liquids
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5024), 50, false);
                    // Each liquid ID is added 50 at a time.
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5025), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5026), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5027), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5028), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5029), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5030), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5031), 50, false);
                    
                    // buildables - lvl1
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5032), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5033), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5035), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5037), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5038), 1, false);
                    
                    // gas can
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5101), 500, false);

                    // outfits
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5145), 1, false); // journalist
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5144), 1, false); // marauder
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5146), 1, false); // black suit
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5147), 1, false); // city wear
                    
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5152), 500, false); // wood pole
                    
                    // resources, lvl2
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5171), 50, false);
                    // Each ID in this group is added 50 at a time.
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5172), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5173), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5174), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5175), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5176), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5177), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5178), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5179), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5180), 50, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5181), 50, false);
                    
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5182), 200, false); // rebar
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5183), 200, false); // concrete post
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5203), 200, false); // steel plate
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5211), 200, false); // wiring
                    
                    // buildables - lvl2
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5184), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5185), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5186), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5187), 1, false);
                    
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5003), 1, false); // Rommel's Drill
                    
                    // medpacks
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5190), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5191), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5192), 1, false);
                    
                    // new weapon components
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5222), 1, false); // combustion valve
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5227), 1, false); // ss/ai neural processor
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5228), 1, false); // sg controls interface
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5231), 1, false); // steam tank
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5232), 1, false); // steam valve
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5229), 1, false); // igniter circuit
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5230), 1, false); // ss/sg grip
                    
                    // new resources
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5267), 1, false);
                    // Each ID in this group is added once.
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5268), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5269), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5270), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5271), 1, false);
                    MenuManager.Instance.inventory.AddItem(ItemFactory.CreateFromID(5272), 1, false);
                }
                break;
        }
        // Runs after every case, including unknown commands, so each Enter closes the console and
        // sets the state back to Playing.
        Deactivate();
    }

}
