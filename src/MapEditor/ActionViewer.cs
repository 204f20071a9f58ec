/*
 * Edits one EventAction in a map-editor inspector row, mapping its loosely typed slots (value1 to
 * value4, pos1, pos2 and operatorType) to labelled UI controls and back. Assigning Action loads an
 * action. It first re-shows the options hidden for dialogue events and raises the initializing
 * flag. ChangeType then chooses which control groups and labels suit the action type, and the
 * stored slot values are copied into those controls. After loading, each edit callback
 * (ChangeValue1, ChangeBool1, ChangeEnum, ChangePosX1 and the rest) converts its control's value
 * for the current type, writes it into the matching slot and calls actionInspector.Save. The
 * shared initializing flag stops those callbacks, and ChangeType's default-writing branch, from
 * acting while the viewer fills its own controls, so Action and actionInspector must be assigned
 * before any user edit arrives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace MapEditor
{
    /// <summary>
    /// A single action row in the inspector. It implements IDrawer through FieldName and is handed
    /// back to Inspector.Instance's pool by Delete and Clear. The same instance can be reused for
    /// another action by assigning Action again, because ChangeType resets every control group each
    /// time.
    /// </summary>
    public class ActionViewer : MonoBehaviour, IDrawer
    {
        #region Fields
        /// <summary>
        /// Dropdown-like panel listing the action types. ToggleTypeOptions shows and hides it, and
        /// may shift its anchoredPosition upward while it is open. It puts the position back to
        /// zero when it closes.
        /// </summary>
        public RectTransform typeOptions;
        /// <summary>
        /// Panel listing the operator symbols for SetInt, SetFloat and SetTime. It is toggled and
        /// repositioned by ToggleOperatorOptions with the same rule as typeOptions.
        /// </summary>
        public RectTransform opOptions;

        /// <summary>
        /// Caption of the type picker. ChangeType writes the raw type name here first, then
        /// replaces it with a spaced label such as "Damage Block Area" when the name matches a
        /// case.
        /// </summary>
        public TextMeshProUGUI typeField;
        /// <summary>
        /// The two free-text inputs. Their text is both what the user sees and the string that
        /// ChangeValue1 and ChangeValue2 parse. ChangeType switches their contentType between
        /// Standard, IntegerNumber and DecimalNumber to suit the slot being edited.
        /// </summary>
        public TMP_InputField value1Field;
        public TMP_InputField value2Field;
        /// <summary>
        /// Dropdown whose options ChangeType rebuilds from the names of AIBehavior, SideDirection,
        /// LookDirection or EquipSlot. The selected index is stored in value3 as a byte by
        /// ChangeEnum.
        /// </summary>
        public TMP_Dropdown enumField;
        /// <summary>
        /// bool1Field writes value2 for every type except StartDialogue, which keeps it in value4.
        /// bool2Field always writes value3 (see ChangeBool1 and ChangeBool2).
        /// </summary>
        public Toggle bool1Field;
        public Toggle bool2Field;
        /// <summary>
        /// Shows the current operator symbol: "=", "+", "-", "*" or "/".
        /// </summary>
        public TextMeshProUGUI opField;

        /// <summary>
        /// Captions retitled by ChangeType so the generic slots read as "Scene", "Entity ID",
        /// "Damage" and so on for the selected type.
        /// </summary>
        public TextMeshProUGUI value1Label;
        public TextMeshProUGUI value2Label;
        public TextMeshProUGUI bool1Label;
        public TextMeshProUGUI bool2Label;
        public TextMeshProUGUI enumLabel;

        /// <summary>
        /// Visibility groups for each control set. Every case in ChangeType's switch sets all
        /// eight, so nothing shown for the previous type stays visible after a type change.
        /// </summary>
        public RectTransform value1Container;
        public RectTransform value2Container;
        public RectTransform opContainer;
        public RectTransform bool1Container;
        public RectTransform bool2Container;
        public RectTransform enumContainer;
        public RectTransform pos1Container;
        public RectTransform pos2Container;

        /// <summary>
        /// Grid coordinates for pos1 and pos2. They are edited by typing (ChangePosX1 and the other
        /// three handlers) or filled from the map picker through SetPos1 and SetPos2.
        /// </summary>
        public TMP_InputField posX1;
        public TMP_InputField posY1;
        public TMP_InputField posX2;
        public TMP_InputField posY2;
        
        /// <summary>
        /// Caption for the first position, set to "Position", "Start Pos" or "Object Pos". The
        /// second position group has no caption field here.
        /// </summary>
        public TextMeshProUGUI pos1Label;

        /// <summary>
        /// UI entries hidden whenever InDialogueEvent is true and shown again when it becomes
        /// false.
        /// </summary>
        public List<RectTransform> eventForbiddenActions;
        /// <summary>
        /// The "*" and "/" operator entries. SetMulDivOperators shows them for SetInt and SetFloat
        /// and hides them for SetTime.
        /// </summary>
        public List<RectTransform> mulDivOperators;
        #endregion

        #region Properties
        /// <summary>
        /// The owning inspector. Every edit callback, ChangeOperator, Delete, GoUp, GoDown, SetPos1
        /// and SetPos2 call its Save, so it must be assigned before any of those run.
        /// </summary>
        [HideInInspector]
        public ActionInspector actionInspector;

        /// <summary>
        /// Raised while the Action setter copies stored values into the controls, and briefly while
        /// a rejected number is written back into a field. While it is true, every Change* handler
        /// except ChangeOperator returns at once. ChangeType also leaves the action's data and Save
        /// alone, and only rebuilds the UI.
        /// </summary>
        private bool initializing;

        /// <summary>
        /// Backing value for InDialogueEvent. Clear also reads it to decide whether to return the
        /// row to the pool.
        /// </summary>
        private bool inDialogueEvent;
        /// <summary>
        /// Writing this property also shows or hides every entry of eventForbiddenActions. The
        /// Action setter always writes false first, so a caller that wants the dialogue restriction
        /// must set it after assigning Action.
        /// </summary>
        public bool InDialogueEvent
        {
            get
            {
                return inDialogueEvent;
            }
            set
            {
                inDialogueEvent = value;
                // Each listed entry gets the inverse of the flag: true hides them all and false
                // shows them all. An empty list does nothing.
                for(int i = 0; i < eventForbiddenActions.Count; i++)
                {
                    eventForbiddenActions[i].gameObject.SetActive(!inDialogueEvent);
                }
            }
        }
        /// <summary>
        /// The action being edited. The handlers mutate it in place and never replace it, except
        /// for whole pos1 and pos2 assignments.
        /// </summary>
        private EventAction action;
        /// <summary>
        /// Loading a new action rebuilds the controls for its type and then fills them from its
        /// slots. Reading returns the same object the handlers keep mutating.
        /// </summary>
        public EventAction Action
        {
            get
            {
                return this.action;
            }
            set
            {
                InDialogueEvent = false;
                // Must be raised before ChangeType and the field writes below. Otherwise
                // ChangeType would overwrite the loaded action with defaults and call Save, and
                // any change callbacks fired by the text assignments would write back into the
                // action.
                initializing = true;
                action = value;
                // The enum name matches ChangeType's string cases, for example
                // ActionType.DamageBlockArea gives "DamageBlockArea". Because initializing is set,
                // this only configures labels, visibility and dropdown options and puts
                // placeholder text in the fields.
                ChangeType(action.actionType.ToString());
                // Overwrites the placeholders ChangeType just wrote with the stored slot values.
                // Types with no case here, such as CameraFadeIn, FreeCamera or CameraShake, have
                // no editable fields, so the placeholders are all they show.
                switch(action.actionType)
                {
                    case EventAction.ActionType.Exit:
                    case EventAction.ActionType.Speak:
                    case EventAction.ActionType.SetTarget:
                    case EventAction.ActionType.SetString:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        break;
                    case EventAction.ActionType.PlayAnimation:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        // The unboxing cast requires value3 to hold a bool. ChangeType's
                        // PlayAnimation default (false) and ChangeBool2 both store bools there.
                        bool2Field.isOn = (bool)action.value3;
                        break;
                    case EventAction.ActionType.StartDialogue:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        bool2Field.isOn = (bool)action.value3;
                        // A null value4 is shown as checked, which matches the true default
                        // ChangeType writes for new StartDialogue actions.
                        bool1Field.isOn = action.value4 != null ? (bool)action.value4 : true;
                        break;
                    case EventAction.ActionType.AddMessage:
                    case EventAction.ActionType.Wait:
                    case EventAction.ActionType.ActivateEntity:
                    case EventAction.ActionType.EntityFadeIn:
                    case EventAction.ActionType.EntityFadeOut:
                    case EventAction.ActionType.Follow:
                    case EventAction.ActionType.Unfollow:
                    case EventAction.ActionType.SetMusic:
                    case EventAction.ActionType.SetAmbient:
                    case EventAction.ActionType.SetZoom:
                    case EventAction.ActionType.SetClock:
                    case EventAction.ActionType.FollowCamera:
                    case EventAction.ActionType.Loop:
                    case EventAction.ActionType.SetCheckpoint:
                        // Types whose only editable slot is value1. Its ToString output goes
                        // straight into the field, whether it is a string, a float (Wait, SetZoom)
                        // or an int (Loop).
                        value1Field.text = action.value1.ToString();
                        break;
                    case EventAction.ActionType.Walk:
                        value1Field.text = action.value1.ToString();
                        bool1Field.isOn = (bool)action.value2;
                        bool2Field.isOn = (bool)action.value3;
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.DamageBlock:
                    case EventAction.ActionType.Teleport:
                        value1Field.text = action.value1.ToString();
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.DamageBlockArea:
                        value1Field.text = action.value1.ToString();
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        posX2.text = action.pos2.x.ToString();
                        posY2.text = action.pos2.y.ToString();
                        break;
                    // These types have no value1 control. The checkbox mirrors value2 and the
                    // position fields mirror pos1.
                    case EventAction.ActionType.SetActive:
                    case EventAction.ActionType.SetInteractable:
                    case EventAction.ActionType.SetLocked:
                    case EventAction.ActionType.SetPermission:
                        bool1Field.isOn = (bool)action.value2;
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.InteractWithObject:
                    case EventAction.ActionType.MoveCamera:
                        value1Field.text = action.value1.ToString();
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.PlaySound:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.DespawnItem:
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.SetProtection:
                    case EventAction.ActionType.SetAggressiveness:
                    case EventAction.ActionType.SetBool:
                    case EventAction.ActionType.SetAllowConversation:
                        value1Field.text = action.value1.ToString();
                        bool1Field.isOn = (bool)action.value2;
                        break;
                    // Only the operator symbol is restored here. Whether "*" and "/" are offered
                    // was already decided by ChangeType's call to SetMulDivOperators for the type.
                    case EventAction.ActionType.SetInt:
                    case EventAction.ActionType.SetFloat:
                    case EventAction.ActionType.SetTime:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        switch (action.operatorType)
                        {
                            case EventAction.OperatorType.Assign:
                                opField.text = "=";
                                break;
                            case EventAction.OperatorType.Add:
                                opField.text = "+";
                                break;
                            case EventAction.OperatorType.Subtract:
                                opField.text = "-";
                                break;
                            case EventAction.OperatorType.Multiply:
                                opField.text = "*";
                                break;
                            case EventAction.OperatorType.Divide:
                                opField.text = "/";
                                break;
                        }
                        break;
                    case EventAction.ActionType.SetBehavior:
                    case EventAction.ActionType.LookAt:
                        value1Field.text = action.value1.ToString();
                        // A null value3 selects index 0. Otherwise the stored byte becomes the
                        // dropdown index, e.g. 2 selects the third name from the options
                        // ChangeType just filled, so ChangeType must run before this assignment.
                        enumField.value = (byte)(action.value3 ?? (byte)0);
                        break;
                    // Both checkboxes are read from value2 and value3, which CutsceneMode uses as
                    // Active and Hide Player.
                    case EventAction.ActionType.CutsceneMode:
                        bool1Field.isOn = (bool)action.value2;
                        bool2Field.isOn = (bool)action.value3;
                        break;
                    case EventAction.ActionType.SpawnItem:
                        value1Field.text = action.value1.ToString();
                        enumField.value = (byte)(action.value3 ?? (byte)0);
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    // value2 holds the Active flag, false by default for a new SetUI action.
                    case EventAction.ActionType.SetUI:
                        bool1Field.isOn = (bool)action.value2;
                        break;
                    case EventAction.ActionType.AddToContainer:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.RemoveFromContainer:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.ClearContainer:
                        posX1.text = action.pos1.x.ToString();
                        posY1.text = action.pos1.y.ToString();
                        break;
                    case EventAction.ActionType.SetEquip:
                        value1Field.text = action.value1.ToString();
                        value2Field.text = action.value2.ToString();
                        enumField.value = (byte)(action.value3 ?? (byte)0);
                        break;
                }
                // Lowered only after every control has been filled, so later user edits reach the
                // handlers.
                initializing = false;
            }
        }
        #endregion

        #region UI
        /// <summary>
        /// Opens or closes the type list. Opening measures the panel in screen space first, so it
        /// can flip upward when there is not enough room.
        /// </summary>
        public void ToggleTypeOptions()
        {
            if(typeOptions.gameObject.activeInHierarchy)
            {
                typeOptions.gameObject.SetActive(false);
                // Resetting to zero on close makes the next open measure from the panel's
                // unshifted position.
                typeOptions.anchoredPosition = Vector2.zero;
                return;
            }
            Rect screenRect = Utils.RectTransformToScreenSpace(typeOptions);
            // Example: with Screen.height 1080, screenRect y 900 and panel height 300, the room is
            // 180, which is less than 300, so anchoredPosition becomes (0, 324), i.e. the height
            // plus 24.
            if(Screen.height - screenRect.position.y < typeOptions.sizeDelta.y) { typeOptions.anchoredPosition = new Vector2(0, typeOptions.sizeDelta.y + 24f); }
            typeOptions.gameObject.SetActive(true);
        }
        /// <summary>
        /// Same open/close and flip rule as ToggleTypeOptions, applied to the operator panel.
        /// </summary>
        public void ToggleOperatorOptions()
        {
            if (opOptions.gameObject.activeInHierarchy)
            {
                opOptions.gameObject.SetActive(false);
                opOptions.anchoredPosition = Vector2.zero;
                return;
            }
            Rect screenRect = Utils.RectTransformToScreenSpace(opOptions);
            if (Screen.height - screenRect.position.y < opOptions.sizeDelta.y) { opOptions.anchoredPosition = new Vector2(0, opOptions.sizeDelta.y + 24f); }
            opOptions.gameObject.SetActive(true);
        }
        /// <summary>
        /// Stores edits of the first text field. How the text is read depends on the current
        /// actionType: raw string, float, clamped byte or int. Save runs at the end on every path
        /// that gets past the guard.
        /// </summary>
        public void ChangeValue1(string value)
        {
            if(initializing)
            {
                return;
            }
            switch(action.actionType)
            {
                // For these types value1 is kept as the raw string, including numeric-looking ones
                // such as SetClock's hour.
                case EventAction.ActionType.Exit:
                case EventAction.ActionType.AddMessage:
                case EventAction.ActionType.StartDialogue:
                case EventAction.ActionType.Speak:
                case EventAction.ActionType.Walk:
                case EventAction.ActionType.Teleport:
                case EventAction.ActionType.ActivateEntity:
                case EventAction.ActionType.PlayAnimation:
                case EventAction.ActionType.EntityFadeIn:
                case EventAction.ActionType.EntityFadeOut:
                case EventAction.ActionType.PlaySound:
                case EventAction.ActionType.InteractWithObject:
                case EventAction.ActionType.SetProtection:
                case EventAction.ActionType.SetAggressiveness:
                case EventAction.ActionType.SetTarget:
                case EventAction.ActionType.Follow:
                case EventAction.ActionType.Unfollow:
                case EventAction.ActionType.SetString:
                case EventAction.ActionType.SetInt:
                case EventAction.ActionType.SetFloat:
                case EventAction.ActionType.SetBool:
                case EventAction.ActionType.SetMusic:
                case EventAction.ActionType.SetAmbient:
                case EventAction.ActionType.SetAllowConversation:
                case EventAction.ActionType.SetBehavior:
                case EventAction.ActionType.SetTime:
                case EventAction.ActionType.SpawnItem:
                case EventAction.ActionType.SetClock:
                case EventAction.ActionType.FollowCamera:
                case EventAction.ActionType.LookAt:
                case EventAction.ActionType.AddToContainer:
                case EventAction.ActionType.RemoveFromContainer:
                case EventAction.ActionType.SetEquip:
                case EventAction.ActionType.SetCheckpoint:
                    action.value1 = value;
                    break;
                // Wait and MoveCamera keep value1 as a float. If neither culture parses the text,
                // value1 stays unchanged, though Save still runs.
                case EventAction.ActionType.Wait:
                case EventAction.ActionType.MoveCamera:
                    // The current culture is tried first, then the invariant one. Example: under a
                    // culture that uses a comma as decimal separator, "1.5" fails the first parse
                    // and is read as 1.5 by the second. AllowDecimalPoint alone rejects a leading
                    // minus sign.
                    if (float.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out float f) || float.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out f))
                    {
                        action.value1 = f;
                    }
                    break;
                // SetZoom keeps value1 as a float clamped to 4 through 10. Example: "12" parses to
                // 12, so value1 becomes 10 and the field shows "10".
                case EventAction.ActionType.SetZoom:
                    if (float.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out f) || float.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out f))
                    {
                        action.value1 = f;
                    }
                    // When both parses fail, TryParse leaves f at 0, so this branch also handles
                    // unreadable text and stores 4.
                    if(f < 4) 
                    { 
                        action.value1 = 4; 
                        value1Field.text = "4"; 
                    }
                    else if(f > 10)
                    {
                        action.value1 = 10;
                        value1Field.text = "10";
                    }
                    break;
                // Both damage types keep value1 as a byte clamped to 0 through 255. Example: "300"
                // becomes 255 and the field is rewritten to "255", while "-5" becomes 0.
                case EventAction.ActionType.DamageBlock:
                case EventAction.ActionType.DamageBlockArea:
                    // int.Parse throws a FormatException on empty or non-integer text, in which
                    // case neither value1 nor Save is reached.
                    int damage = int.Parse(value);
                    if(damage < 0) 
                    { 
                        damage = 0; 
                        value1Field.text = "0"; 
                    }
                    else if(damage > 255)
                    {
                        damage = 255;
                        value1Field.text = "255";
                    }
                    // After the clamp the byte conversion cannot wrap. Without it, 300 would have
                    // become 44.
                    action.value1 = (byte)damage;
                    break;
                // Loop keeps value1 as an int. Text that is not an integer is replaced by the
                // previous value, or by "1" when value1 is null.
                case EventAction.ActionType.Loop:
                    if (int.TryParse(value, out int i))
                    {
                        action.value1 = i;
                    }
                    else
                    {
                        // initializing is raised around the text write so that any change callback
                        // this assignment fires returns early instead of parsing the restored text
                        // again.
                        initializing = true;
                        value1Field.text = action.value1 != null ? action.value1.ToString() : "1";
                        initializing = false;
                    }
                    break;
            }
                
            // Reached for every type after the guard, including types with no case above and
            // failed float parses.
            actionInspector.Save();
        }
        /// <summary>
        /// Stores edits of the second text field. value2 is kept as a string, an int or a float
        /// according to actionType. Unparseable numbers are reverted in the field, and Save still
        /// runs.
        /// </summary>
        public void ChangeValue2(string value)
        {
            if (initializing)
            {
                return;
            }
            switch(action.actionType)
            {
                // These types keep value2 as the raw string, e.g. Exit's Start ID or SetEquip's
                // item name.
                case EventAction.ActionType.Exit:
                case EventAction.ActionType.StartDialogue:
                case EventAction.ActionType.Speak:
                case EventAction.ActionType.PlayAnimation:
                case EventAction.ActionType.SetTarget:
                case EventAction.ActionType.SetString:
                case EventAction.ActionType.SetEquip:
                    action.value2 = value;
                    break;
                // Integer slot: SetInt's value and the container quantity. Text that is not an
                // integer is replaced by the previous value, or by "0" when value2 is null.
                case EventAction.ActionType.SetInt:
                case EventAction.ActionType.AddToContainer:
                case EventAction.ActionType.RemoveFromContainer:
                    if (int.TryParse(value, out int i))
                    {
                        action.value2 = i;
                    }
                    else
                    {
                        // Suppresses callbacks during the write-back, as in the Loop branch of
                        // ChangeValue1.
                        initializing = true;
                        value2Field.text = action.value2 != null ? action.value2.ToString() : "0";
                        initializing = false;
                    }
                    break;
                // Float slot parsed with the same two-culture rule as ChangeValue1. Example:
                // "0.25" is stored as 0.25f for PlaySound's delay.
                case EventAction.ActionType.PlaySound:
                case EventAction.ActionType.SetFloat:
                case EventAction.ActionType.SetTime:
                    if (float.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out float f) || float.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out f))
                    {
                        action.value2 = f;
                    } else
                    {
                        initializing = true;
                        value2Field.text = action.value2 != null ? action.value2.ToString() : "0";
                        initializing = false;
                    }
                    break;
            }
            actionInspector.Save();
        }
        /// <summary>
        /// Stores the first checkbox. Every type keeps it in value2 except StartDialogue, whose
        /// value2 already holds the "Player look to" text.
        /// </summary>
        public void ChangeBool1(bool value)
        {
            if (initializing)
            {
                return;
            }
            switch (action.actionType)
            {
                // StartDialogue's "Look to player" flag goes to value4, leaving value3 to the Zoom
                // checkbox handled by ChangeBool2.
                case EventAction.ActionType.StartDialogue:
                    action.value4 = value;
                    break;
                default:
                    action.value2 = value;
                    break;
            }
            actionInspector.Save();
        }
        /// <summary>
        /// The second checkbox always maps to value3, e.g. Walk's Wait Finish, PlayAnimation's
        /// Wait, StartDialogue's Zoom or CutsceneMode's Hide Player.
        /// </summary>
        public void ChangeBool2(bool value)
        {
            if(initializing)
            {
                return;
            }
            action.value3 = value;
            actionInspector.Save();
        }
        /// <summary>
        /// Stores the dropdown index in value3 as a byte. That slot is shared with ChangeBool2, but
        /// no type shows both the dropdown and the second checkbox, so they never compete.
        /// </summary>
        public void ChangeEnum(int value)
        {
            if(initializing)
            {
                return;
            }
            action.value3 = (byte)value;
            actionInspector.Save();
        }
        /// <summary>
        /// Stores pos1.x. int.Parse throws a FormatException on empty or non-integer text, e.g.
        /// while the field is cleared, and then skips Save.
        /// </summary>
        public void ChangePosX1(string value)
        {
            if (initializing)
            {
                return;
            }
            action.pos1.x = int.Parse(value);
            actionInspector.Save();
        }
        /// <summary>
        /// Stores pos1.y, with the same parsing rule as ChangePosX1.
        /// </summary>
        public void ChangePosY1(string value)
        {
            if (initializing)
            {
                return;
            }
            action.pos1.y = int.Parse(value);
            actionInspector.Save();
        }
        /// <summary>
        /// Stores pos2.x, used only by DamageBlockArea's end corner. Same parsing rule as
        /// ChangePosX1.
        /// </summary>
        public void ChangePosX2(string value)
        {
            if (initializing)
            {
                return;
            }
            action.pos2.x = int.Parse(value);
            actionInspector.Save();
        }
        /// <summary>
        /// Stores pos2.y, with the same parsing rule as ChangePosX1.
        /// </summary>
        public void ChangePosY2(string value)
        {
            if (initializing)
            {
                return;
            }
            action.pos2.y = int.Parse(value);
            actionInspector.Save();
        }
        /// <summary>
        /// Switches the row to another action type. Outside loading it sets actionType and writes
        /// default slot values. In every case it labels and shows the matching control groups,
        /// hides the rest and puts placeholder text in the fields. A name with no case leaves
        /// typeField showing that name and changes nothing else, though Save still runs when not
        /// loading.
        /// </summary>
        public void ChangeType(string typeName)
        {
            typeField.text = typeName;
            switch (typeName)
            {
                // Exit stores Scene in value1 and Start ID in value2, both as strings.
                case "Exit":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Exit;
                        action.value1 = "";
                        action.value2 = "";
                    }
                    typeField.text = "Exit";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Scene";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Start ID";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // AddMessage uses only value1, a message code string.
                case "AddMessage":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.AddMessage;
                        action.value1 = "";
                    }
                    typeField.text = "Add Message";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Message Code";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // Wait stores a float time in value1, starting at 0. The DecimalNumber content
                // type limits what ChangeValue1 receives.
                case "Wait":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Wait;
                        action.value1 = 0f;
                    }
                    typeField.text = "Wait";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "0";
                    value1Field.contentType = TMP_InputField.ContentType.DecimalNumber;
                    value1Label.text = "Time";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetActive has no value1. The Active checkbox writes value2 (default true) and
                // the target cell is pos1, starting at the origin.
                case "SetActive":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetActive;
                        action.value2 = true;
                        action.pos1 = new Vector2i();
                    }
                    typeField.text = "Set Active";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Active";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // DamageBlock starts with a byte 0 damage in value1, which ChangeValue1 keeps
                // clamped to 0 through 255, and a target cell in pos1.
                case "DamageBlock":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.DamageBlock;
                        action.value1 = (byte)0;
                        action.pos1 = new Vector2i();
                    }
                    typeField.text = "Damage Block";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "0";
                    value1Field.contentType = TMP_InputField.ContentType.IntegerNumber;
                    value1Label.text = "Damage";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // DamageBlockArea adds pos2 to DamageBlock's fields. pos1 is labelled "Start Pos",
                // and pos2 shows without a caption.
                case "DamageBlockArea":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.DamageBlockArea;
                        action.value1 = (byte)0;
                        action.pos1 = new Vector2i();
                        action.pos2 = new Vector2i();
                    }
                    typeField.text = "Damage Block Area";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "0";
                    value1Field.contentType = TMP_InputField.ContentType.IntegerNumber;
                    value1Label.text = "Damage";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Start Pos";
                    pos2Container.gameObject.SetActive(true);
                    posX2.text = "0";
                    posY2.text = "0";
                    break;
                // StartDialogue uses all four value slots: dialogue name in value1, "Player look
                // to" text in value2, Zoom (value3) and "Look to player" (value4). Both flags
                // start true.
                case "StartDialogue":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.StartDialogue;
                        action.value1 = "";
                        action.value2 = "";
                        action.value3 = true;
                        action.value4 = true;
                    }
                    typeField.text = "Start Dialogue";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Dialogue Name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Player look to";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Look to player";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(true);
                    bool2Label.text = "Zoom";
                    bool2Field.isOn = true;
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // Speak pairs an entity ID in value1 with a text code in value2.
                case "Speak":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Speak;
                        action.value1 = "";
                        action.value2 = "";
                    }
                    typeField.text = "Speak";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Text Code";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // Walk keeps the entity ID in value1, Run in value2 through bool1, Wait Finish in
                // value3 through bool2, and the destination cell in pos1. Both flags start false.
                case "Walk":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Walk;
                        action.value1 = "";
                        action.value2 = false;
                        action.value3 = false;
                    }
                    typeField.text = "Walk";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Run";
                    bool1Field.isOn = false;
                    bool2Container.gameObject.SetActive(true);
                    bool2Label.text = "Wait Finish";
                    bool2Field.isOn = false;
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetAllowConversation stores the entity ID in value1 and the Allow flag in
                // value2, starting true.
                case "SetAllowConversation":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetAllowConversation;
                        action.value1 = "";
                        action.value2 = true;
                    }
                    typeField.text = "Set Allow Conversation";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    bool1Label.text = "Allow";
                    bool1Field.isOn = true;
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetBehavior pairs an entity ID in value1 with a behavior index in value3,
                // starting at 0.
                case "SetBehavior":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetBehavior;
                        action.value1 = "";
                        action.value3 = (byte)0;
                    }
                    typeField.text = "Set Behavior";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(true);
                    enumLabel.text = "Behavior";
                    // The options are cleared before adding, so switching between enum-backed
                    // types never mixes lists. The stored byte is a position in this name list.
                    enumField.ClearOptions();
                    List<string> behaviors = new List<string>(Enum.GetNames(typeof(AIBehavior)));
                    enumField.AddOptions(behaviors);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // Teleport keeps the entity ID in value1 and the destination cell in pos1.
                case "Teleport":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Teleport;
                        action.value1 = "";
                    }
                    typeField.text = "Teleport";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // Follow, Unfollow, ActivateEntity, EntityFadeIn, EntityFadeOut and FollowCamera
                // below all share one layout: a single entity ID string in value1 and nothing
                // else.
                case "Follow":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Follow;
                        action.value1 = "";
                    }
                    typeField.text = "Follow";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "Unfollow":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Unfollow;
                        action.value1 = "";
                    }
                    typeField.text = "Unfollow";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "ActivateEntity":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.ActivateEntity;
                        action.value1 = "";
                    }
                    typeField.text = "Activate Entity";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetProtection and SetAggressiveness both store an entity ID in value1 and a flag
                // in value2, starting true.
                case "SetProtection":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetProtection;
                        action.value1 = "";
                        action.value2 = true;
                    }
                    typeField.text = "Set Protection";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    bool1Label.text = "Protection";
                    bool1Field.isOn = true;
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "SetAggressiveness":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetAggressiveness;
                        action.value1 = "";
                        action.value2 = true;
                    }
                    typeField.text = "Set Aggressiveness";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Aggressive";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetTarget stores the acting entity in value1 and the target entity in value2,
                // both as ID strings.
                case "SetTarget":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetTarget;
                        action.value1 = "";
                        action.value2 = "";
                    }
                    typeField.text = "Set Target";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Target ID";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // PlayAnimation stores the entity ID in value1, the animation name in value2 and
                // the Wait flag in value3, starting false. Only the second checkbox is shown.
                case "PlayAnimation":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.PlayAnimation;
                        action.value1 = "";
                        action.value2 = "";
                        action.value3 = false;
                    }
                    typeField.text = "Play Animation";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Animation Name";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(true);
                    bool2Label.text = "Wait";
                    bool2Field.isOn = false;
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "EntityFadeIn":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.EntityFadeIn;
                        action.value1 = "";
                    }
                    typeField.text = "Entity Fade to Opaque";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "EntityFadeOut":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.EntityFadeOut;
                        action.value1 = "";
                    }
                    typeField.text = "Entity Fade to Transparent";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // The camera fade and dark types below take no parameters. Only actionType
                // changes, and every control group is hidden.
                case "CameraFadeIn":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.CameraFadeIn;
                    }
                    typeField.text = "Camera Fade to Dark";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "CameraFadeOut":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.CameraFadeOut;
                    }
                    typeField.text = "Camera Fade to Clear";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "CameraSetDark":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.CameraSetDark;
                    }
                    typeField.text = "Camera Set Dark";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetInteractable, SetLocked and SetPermission share SetActive's layout: a flag in
                // value2, starting true, and a cell in pos1. Only the checkbox caption differs.
                case "SetInteractable":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetInteractable;
                        action.value2 = true;
                    }
                    typeField.text = "Set Interactable";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Interactable";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "SetLocked":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetLocked;
                        action.value2 = true;
                    }
                    typeField.text = "Set Locked";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Locked";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "SetPermission":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetPermission;
                        action.value2 = true;
                    }
                    typeField.text = "Set Permission";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Permission";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // InteractWithObject keeps the entity ID in value1 and the object's cell in pos1,
                // captioned "Object Pos".
                case "InteractWithObject":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.InteractWithObject;
                        action.value1 = "";
                    }
                    typeField.text = "Interact With Object";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Object Pos";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // PlaySound stores the sound name string in value1, a float delay in value2
                // (starting at 0) and the source cell in pos1.
                case "PlaySound":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.PlaySound;
                        action.value1 = "";
                        action.value2 = 0f;
                    }
                    typeField.text = "Play Sound";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Sound name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "0";
                    value2Field.contentType = TMP_InputField.ContentType.DecimalNumber;
                    value2Label.text = "Delay";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetMusic and SetAmbient each store one name string in value1.
                case "SetMusic":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetMusic;
                        action.value1 = "";
                    }
                    typeField.text = "Set Music";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Music name";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "SetAmbient":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetAmbient;
                        action.value1 = "";
                    }
                    typeField.text = "Set Ambient";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Ambient name";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetZoom starts at 6, inside the 4 to 10 range that ChangeValue1 enforces on
                // every later edit.
                case "SetZoom":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetZoom;
                        action.value1 = 6f;
                    }
                    typeField.text = "Set Zoom";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "6";
                    value1Field.contentType = TMP_InputField.ContentType.DecimalNumber;
                    value1Label.text = "Zoom";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // MoveCamera stores a float max speed in value1 (starting at 100) and the camera's
                // target cell in pos1.
                case "MoveCamera":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.MoveCamera;
                        action.value1 = 100f;
                    }
                    typeField.text = "Move Camera";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "100";
                    value1Field.contentType = TMP_InputField.ContentType.DecimalNumber;
                    value1Label.text = "Max Speed";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "FollowCamera":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.FollowCamera;
                        action.value1 = "";
                    }
                    typeField.text = "Follow Camera";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // FreeCamera and UpdatePlayerEquip take no parameters.
                case "FreeCamera":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.FreeCamera;
                    }
                    typeField.text = "Free Camera";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "UpdatePlayerEquip":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.UpdatePlayerEquip;
                    }
                    typeField.text = "Update Player Equip";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetString stores a variable name in value1 and its string value in value2.
                case "SetString":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetString;
                        action.value1 = "";
                        action.value2 = "";
                    }
                    typeField.text = "Set String";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Value";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetInt stores the variable name in value1, an int operand in value2 and an
                // operator, reset to Assign. All five operators are offered.
                case "SetInt":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetInt;
                        action.value1 = "";
                        action.value2 = 0;
                        action.operatorType = EventAction.OperatorType.Assign;
                    }
                    typeField.text = "Set Int";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "0";
                    value2Field.contentType = TMP_InputField.ContentType.IntegerNumber;
                    value2Label.text = "Value";
                    opContainer.gameObject.SetActive(true);
                    SetMulDivOperators(true);
                    opField.text = "=";
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetFloat matches SetInt but keeps a float operand in value2, with all five
                // operators offered.
                case "SetFloat":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetFloat;
                        action.value1 = "";
                        action.value2 = 0f;
                        action.operatorType = EventAction.OperatorType.Assign;
                    }
                    typeField.text = "Set Float";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "0";
                    value2Field.contentType = TMP_InputField.ContentType.DecimalNumber;
                    value2Label.text = "Value";
                    opContainer.gameObject.SetActive(true);
                    SetMulDivOperators(true);
                    opField.text = "=";
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetBool stores the variable name in value1 and the checkbox value in value2,
                // starting true.
                case "SetBool":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetBool;
                        action.value1 = "";
                        action.value2 = true;
                    }
                    typeField.text = "Set Bool";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Name";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    bool1Label.text = "Value";
                    bool1Field.isOn = true;
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetTime keeps a float operand in value2, like SetFloat, but hides "*" and "/",
                // so only =, + and - can be chosen.
                case "SetTime":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetTime;
                        action.value1 = "";
                        action.value2 = 0f;
                        action.operatorType = EventAction.OperatorType.Assign;
                    }
                    typeField.text = "Set Time";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "0";
                    value2Field.contentType = TMP_InputField.ContentType.DecimalNumber;
                    value2Label.text = "Value";
                    opContainer.gameObject.SetActive(true);
                    SetMulDivOperators(false);
                    opField.text = "=";
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // CutsceneMode stores Active in value2 (starting true) and Hide Player in value3
                // (starting false), with no text fields.
                case "CutsceneMode":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.CutsceneMode;
                        action.value2 = true;
                        action.value3 = false;
                    }
                    typeField.text = "Cutscene Mode";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Active";
                    bool1Field.isOn = true;
                    bool2Container.gameObject.SetActive(true);
                    bool2Label.text = "Hide Player";
                    bool2Field.isOn = false;
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SpawnItem stores the item name in value1, a SideDirection index in value3
                // (starting at 0) and the spawn cell in pos1.
                case "SpawnItem":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SpawnItem;
                        action.value1 = "";
                        action.value3 = (byte)0;
                    }
                    typeField.text = "Spawn Item";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Item name";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(true);
                    enumLabel.text = "Direction";
                    enumField.ClearOptions();
                    List<string> sideDirections = new List<string>(Enum.GetNames(typeof(SideDirection)));
                    enumField.AddOptions(sideDirections);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // DespawnItem needs only a cell in pos1.
                case "DespawnItem":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.DespawnItem;
                    }
                    typeField.text = "Despawn Item";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetClock keeps the hour as a raw string in value1. ChangeValue1 does not convert
                // it to a number.
                case "SetClock":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetClock;
                        action.value1 = "";
                    }
                    typeField.text = "Set Clock";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Hour";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // LookAt stores the entity ID in value1 and a LookDirection index in value3,
                // starting at 0.
                case "LookAt":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.LookAt;
                        action.value1 = "";
                        action.value3 = (byte)0;
                    }
                    typeField.text = "Look At";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(true);
                    enumLabel.text = "Direction";
                    enumField.ClearOptions();
                    List<string> lookDirections = new List<string>(Enum.GetNames(typeof(LookDirection)));
                    enumField.AddOptions(lookDirections);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetUI has a single flag in value2, starting false.
                case "SetUI":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetUI;
                        action.value2 = false;
                    }
                    typeField.text = "Set UI";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(true);
                    bool1Label.text = "Active";
                    bool1Field.isOn = false;
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // AddToContainer and RemoveFromContainer store an item name in value1, an int
                // quantity in value2 (starting at 1) and the container cell in pos1. ChangeValue2
                // parses the quantity as an int.
                case "AddToContainer":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.AddToContainer;
                        action.value1 = "";
                        action.value2 = 1;
                        action.pos1.x = 0;
                        action.pos1.y = 0;
                    }
                    typeField.text = "Add to Container";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Item name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "1";
                    value2Label.text = "Quantity";
                    value2Field.contentType = TMP_InputField.ContentType.IntegerNumber;
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                case "RemoveFromContainer":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.RemoveFromContainer;
                        action.value1 = "";
                        action.value2 = 1;
                        action.pos1.x = 0;
                        action.pos1.y = 0;
                    }
                    typeField.text = "Remove from Container";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Item name";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "1";
                    value2Label.text = "Quantity";
                    value2Field.contentType = TMP_InputField.ContentType.IntegerNumber;
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // ClearContainer needs only the container cell in pos1.
                case "ClearContainer":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.ClearContainer;
                    }
                    typeField.text = "Clear Container";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(true);
                    posX1.text = "0";
                    posY1.text = "0";
                    pos1Label.text = "Position";
                    pos2Container.gameObject.SetActive(false);
                    break;
                // CameraShake shows no controls. It writes a byte 0 into value3 as its default.
                case "CameraShake":
                    if(!initializing)
                    {
                        action.actionType = EventAction.ActionType.CameraShake;
                        action.value3 = (byte)0;
                    }
                    typeField.text = "Camera Shake";
                    value1Container.gameObject.SetActive(false);
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // Loop stores an int index in value1, starting at 1. ChangeValue1 reverts any text
                // that is not an integer.
                case "Loop":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.Loop;
                        action.value1 = 1;
                    }
                    typeField.text = "Loop";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "1";
                    value1Field.contentType = TMP_InputField.ContentType.IntegerNumber;
                    value1Label.text = "From index";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetEquip stores the entity ID in value1, the item name in value2 and an
                // EquipSlot index in value3, starting at 0.
                case "SetEquip":
                    if(!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetEquip;
                        action.value1 = "";
                        action.value2 = "";
                        action.value3 = (byte)0;
                    }
                    typeField.text = "Set Equip";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Entity ID";
                    value2Container.gameObject.SetActive(true);
                    value2Field.text = "";
                    value2Field.contentType = TMP_InputField.ContentType.Standard;
                    value2Label.text = "Item name";
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(true);
                    enumLabel.text = "Slot";
                    enumField.ClearOptions();
                    List<string> equipSlots = new List<string>(Enum.GetNames(typeof(EquipSlot)));
                    enumField.AddOptions(equipSlots);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
                // SetCheckpoint stores a checkpoint ID string in value1.
                case "SetCheckpoint":
                    if (!initializing)
                    {
                        action.actionType = EventAction.ActionType.SetCheckpoint;
                        action.value1 = "";
                    }
                    typeField.text = "Set Checkpoint";
                    value1Container.gameObject.SetActive(true);
                    value1Field.text = "";
                    value1Field.contentType = TMP_InputField.ContentType.Standard;
                    value1Label.text = "Checkpoint ID";
                    value2Container.gameObject.SetActive(false);
                    opContainer.gameObject.SetActive(false);
                    bool1Container.gameObject.SetActive(false);
                    bool2Container.gameObject.SetActive(false);
                    enumContainer.gameObject.SetActive(false);
                    pos1Container.gameObject.SetActive(false);
                    pos2Container.gameObject.SetActive(false);
                    break;
            }
            // While loading, the action is unchanged, so nothing is saved. A user-driven type
            // change saves the new defaults.
            if(!initializing)
            {
                actionInspector.Save();
            }
        }
        /// <summary>
        /// Sets the operator from a symbol chosen in opOptions. There is no initializing guard,
        /// because the Action setter writes opField directly instead of calling this.
        /// </summary>
        public void ChangeOperator(string operatorName)
        {
            opField.text = operatorName;
            // A symbol with no case only changes opField's text, leaving operatorType as it was,
            // though Save still runs.
            switch(operatorName)
            {
                case "=":
                    action.operatorType = EventAction.OperatorType.Assign;
                    opField.text = "=";
                    break;
                case "+":
                    action.operatorType = EventAction.OperatorType.Add;
                    opField.text = "+";
                    break;
                case "-":
                    action.operatorType = EventAction.OperatorType.Subtract;
                    opField.text = "-";
                    break;
                case "*":
                    action.operatorType = EventAction.OperatorType.Multiply;
                    opField.text = "*";
                    break;
                case "/":
                    action.operatorType = EventAction.OperatorType.Divide;
                    opField.text = "/";
                    break;
            }
            actionInspector.Save();
        }
        /// <summary>
        /// Shows or hides the "*" and "/" entries together. An empty list makes this a no-op.
        /// </summary>
        public void SetMulDivOperators(bool value)
        {
            for(int i = 0; i < mulDivOperators.Count; i++)
            {
                mulDivOperators[i].gameObject.SetActive(value);
            }
        }
        /// <summary>
        /// Hands this row back to the inspector's pool, then saves. The save therefore happens
        /// after the row has been pooled.
        /// </summary>
        public void Delete()
        {
            Inspector.Instance.ToPool(this);
            actionInspector.Save();
        }
        /// <summary>
        /// Moves the row one place earlier among its siblings and saves. Sibling index 0 is never
        /// entered, so a row at index 1 stays put. Example: index 3 becomes 2.
        /// </summary>
        public void GoUp()
        {
            int siblingIndex = this.transform.GetSiblingIndex();
            if (siblingIndex == 1)
            {
                return;
            }
            this.transform.SetSiblingIndex(siblingIndex - 1);
            actionInspector.Save();
        }
        /// <summary>
        /// Moves the row one place later and saves. The last child stays put. Example: with 5
        /// children, index 4 does not move and index 2 becomes 3.
        /// </summary>
        public void GoDown()
        {
            int siblingIndex = this.transform.GetSiblingIndex();
            if (siblingIndex == this.transform.parent.childCount - 1)
            {
                return;
            }
            this.transform.SetSiblingIndex(siblingIndex + 1);
            actionInspector.Save();
        }
        /// <summary>
        /// Returns the row to the pool unless it is flagged as part of a dialogue event. Unlike
        /// Delete, it does not call Save.
        /// </summary>
        public void Clear()
        {
            if(!inDialogueEvent)
                Inspector.Instance.ToPool(this);
        }
        #endregion
        #region IDrawer
        /// <summary>
        /// IDrawer caption for this drawer, always "Action".
        /// </summary>
        public string FieldName
        {
            get
            {
                return "Action";
            }
        }
        #endregion
        /// <summary>
        /// Starts picking pos1 from the map. The get tool receives SetPos1 as its callback and is
        /// then selected, so the chosen cell arrives later through SetPos1.
        /// </summary>
        public void GetPos1()
        {
            MapEditorManager.Instance.getTool.action = new Action<Vector2i>(SetPos1);
            MapEditorManager.Instance.getTool.Select();
        }
        /// <summary>
        /// Callback for the map picker. It mirrors the picked cell in the text fields, assigns both
        /// coordinates to pos1 in one step and saves.
        /// </summary>
        public void SetPos1(Vector2i pos)
        {
            posX1.text = pos.x.ToString();
            posY1.text = pos.y.ToString();
            this.action.pos1 = pos;
            this.actionInspector.Save();
        }
        /// <summary>
        /// Same picking flow as GetPos1, routed to SetPos2 for DamageBlockArea's second corner.
        /// </summary>
        public void GetPos2()
        {
            MapEditorManager.Instance.getTool.action = new Action<Vector2i>(SetPos2);
            MapEditorManager.Instance.getTool.Select();
        }
        /// <summary>
        /// Callback for the pos2 picker. It shows the picked cell, stores it in pos2 and saves.
        /// </summary>
        public void SetPos2(Vector2i pos)
        {
            posX2.text = pos.x.ToString();
            posY2.text = pos.y.ToString();
            this.action.pos2 = pos;
            this.actionInspector.Save();
        }
    }
}
