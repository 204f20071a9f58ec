/*
 * Defines one step of a scripted event as a tagged record and converts it to and from a binary
 * stream. The ActionType tag decides which of the four loosely typed value slots, the two grid
 * positions and the operator matter. SaveToStream writes the tag as one byte followed by only that
 * kind's fields, and LoadFromStream reads the tag and then the same fields in the same order. The
 * two switch statements must stay in step case by case, because the stream carries no field names
 * or markers beyond string length prefixes, so one misplaced read shifts every later value. Saving
 * emits one fixed layout per kind, while loading takes a data version from the caller and fills
 * defaults for fields that older streams lack.
 */
using System;
using System.IO;
using UnityEngine;


/// <summary>
/// Each action kind uses its own subset of the slots, and not always starting at value1. For
/// example, SetActive uses only value2 and pos1, while SetBehavior uses value1 and value3 and
/// leaves value2 unused.
/// </summary>
public struct EventAction
{
    /// <summary>
    /// The numeric value of each member is the tag byte written to the stream, so inserting,
    /// removing or reordering members changes how existing data decodes. Members run from Exit at 0
    /// to Unfollow at 27, leave 28 and 29 unassigned, then restart at 30 with SetString and end at
    /// 56 with UpdatePlayerEquip, so every tag fits in one byte.
    /// </summary>
    public enum ActionType
    {
        Exit,
        AddMessage,
        Wait,
        SetActive,
        /// <summary>
        /// ChangeDirection, CameraFadeIn, CameraFadeOut, CameraSetDark, FreeCamera and
        /// UpdatePlayerEquip have no case in either switch. They are stored as the tag byte alone
        /// and load with every other field at its default.
        /// </summary>
        ChangeDirection,
        DamageBlock,
        StartDialogue,
        Speak,
        Walk,
        DamageBlockArea,
        Teleport,
        ActivateEntity,
        PlayAnimation,
        EntityFadeIn,
        EntityFadeOut,
        CameraFadeIn,
        CameraFadeOut,
        CameraSetDark,
        SetInteractable,
        PlaySound,
        InteractWithObject,
        SetProtection,
        SetAggressiveness,
        SetTarget,
        SetLocked,
        SetPermission,
        Follow,
        Unfollow,
        /// <summary>
        /// The explicit 30 fixes this tag and every tag after it; without it SetString would take
        /// 28 and every following tag would shift down by two.
        /// </summary>
        SetString = 30,
        SetInt,
        SetFloat,
        SetBool,
        SetMusic,
        SetAmbient,
        SetZoom,
        MoveCamera,
        FreeCamera,
        SetAllowConversation,
        SetBehavior,
        CutsceneMode,
        SetTime,
        SpawnItem,
        DespawnItem,
        SetClock,
        FollowCamera,
        LookAt,
        SetUI,
        AddToContainer,
        RemoveFromContainer,
        ClearContainer,
        CameraShake,
        Loop,
        SetEquip,
        SetCheckpoint,
        UpdatePlayerEquip
    }

    /// <summary>
    /// Tells SetInt, SetFloat and SetTime how value2 combines with its target. It is written as a
    /// byte only for those three kinds, and it stays Assign (0) after loading any other kind.
    /// </summary>
    public enum OperatorType
    {
        Assign,
        Add,
        Subtract,
        Multiply,
        Divide
    }

    public ActionType actionType;
    /// <summary>
    /// The slots hold boxed strings, floats, ints, bools or bytes depending on actionType. Saving
    /// unboxes with exact casts, so a slot must hold precisely the type its case expects; a boxed
    /// int in a byte slot, for instance, throws InvalidCastException rather than converting.
    /// </summary>
    public object value1;
    public object value2;
    public object value3;
    public object value4;
    /// <summary>
    /// Grid coordinates whose components are read back with ReadInt32; pos2 is written only for
    /// DamageBlockArea.
    /// </summary>
    public Vector2i pos1;
    public Vector2i pos2;
    public OperatorType operatorType;

    /// <summary>
    /// Writes the tag byte and then this kind's fields in a fixed order. A null slot is replaced by
    /// a per-case default rather than skipped, so each kind always produces the same field sequence
    /// and the reader needs no presence flags. Strings lose every carriage return and line feed
    /// before writing, so a two-line text comes back as a single line with the lines joined.
    /// </summary>
    public void SaveToStream (BinaryWriter writer)
    {
        // The byte cast loses nothing while tags stay at or below 255; the highest member is 56.
        writer.Write((byte)actionType);
        switch (actionType)
        {
            case ActionType.Exit:
                // Strings use BinaryWriter's length-prefixed encoding, which ReadString consumes
                // on load; a null slot is written as an empty string, so loading never yields null
                // for these fields.
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.AddMessage:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.Wait:
                // The conditional promotes the literal 0 to float, so this always writes four
                // bytes as a Single, matching ReadSingle on load.
                writer.Write(value1 == null ? 0 : (float)value1);
                break;
            case ActionType.SetActive:
                // SetActive keeps its flag in value2, not value1, and a missing flag is saved as
                // true.
                writer.Write(value2 == null ? true : (bool)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.DamageBlock:
                writer.Write(value1 == null ? (byte)0 : (byte)value1);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            // Two corners are written, pos1 then pos2. With the tag and the byte value, this case
            // takes 1 + 1 + 16 = 18 bytes.
            case ActionType.DamageBlockArea:
                writer.Write(value1 == null ? (byte)0 : (byte)value1);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                writer.Write(pos2.x);
                writer.Write(pos2.y);
                break;
            case ActionType.StartDialogue:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                // Both flags are always written, even though LoadFromStream reads value3 only from
                // version 3 and value4 only from version 7; a missing flag is saved as true.
                writer.Write(value3 == null ? true : (bool)value3);
                writer.Write(value4 == null ? true : (bool)value4);
                break;
            case ActionType.Speak:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.SetAllowConversation:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? true : (bool)value2);
                break;
            case ActionType.SetBehavior:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                // SetBehavior skips value2 and keeps its byte in value3, the same slot
                // LoadFromStream fills.
                writer.Write(value3 == null ? (byte)0 : (byte)value3);
                break;
            case ActionType.Walk:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                // Walk writes its name, then two flags that both default to false, then the target
                // cell.
                writer.Write(value2 == null ? false : (bool)value2);
                writer.Write(value3 == null ? false : (bool)value3);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.Follow:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.Unfollow:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.Teleport:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.ActivateEntity:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.PlayAnimation:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                writer.Write(value3 == null ? false : (bool)value3);
                break;
            case ActionType.EntityFadeIn:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.EntityFadeOut:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.SetInteractable:
                writer.Write(value2 == null ? true : (bool)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.SetLocked:
                writer.Write(value2 == null ? true : (bool)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.SetPermission:
                writer.Write(value2 == null ? true : (bool)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.SetProtection:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? true : (bool)value2);
                break;
            case ActionType.SetAggressiveness:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? true : (bool)value2);
                break;
            case ActionType.SetTarget:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.InteractWithObject:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.PlaySound:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                // The float in value2 defaults to 0f when missing.
                writer.Write(value2 == null ? 0f : (float)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.SetZoom:
                writer.Write(value1 == null ? 0f : (float)value1);
                break;
            case ActionType.MoveCamera:
                // The default here is 100f, not 0. Actions loaded from streams below version 6
                // keep a null value1, so they are saved again with 100f.
                writer.Write(value1 == null ? 100f : (float)value1);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.FollowCamera:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.SetMusic:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.SetAmbient:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.SetString:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.SetInt:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                // Traced example: value1 "gold", value2 5 and operatorType Add give tag byte 31, a
                // one-byte length 4 followed by the four characters, the Int32 5 in little-endian
                // order and operator byte 1. That is eleven bytes in total.
                writer.Write(value2 == null ? 0 : (int)value2);
                writer.Write((byte)operatorType);
                break;
            case ActionType.SetFloat:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? 0f : (float)value2);
                writer.Write((byte)operatorType);
                break;
            case ActionType.SetBool:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? true : (bool)value2);
                break;
            case ActionType.SetTime:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? 0f : (float)value2);
                writer.Write((byte)operatorType);
                break;
            case ActionType.CutsceneMode:
                // CutsceneMode uses only value2 and value3, and both default to false.
                writer.Write(value2 == null ? false : (bool)value2);
                writer.Write(value3 == null ? false : (bool)value3);
                break;
            case ActionType.SpawnItem:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value3 == null ? (byte)0 : (byte)value3);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.DespawnItem:
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.SetClock:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ActionType.LookAt:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value3 == null ? (byte)0 : (byte)value3);
                break;
            case ActionType.SetUI:
                // SetUI writes only value2.
                writer.Write(value2 == null ? false : (bool)value2);
                break;
            case ActionType.AddToContainer:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                // A missing count defaults to 1, not 0; RemoveFromContainer below uses the same
                // default.
                writer.Write(value2 == null ? 1 : (int)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.RemoveFromContainer:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? 1 : (int)value2);
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.ClearContainer:
                writer.Write(pos1.x);
                writer.Write(pos1.y);
                break;
            case ActionType.CameraShake:
                // CameraShake keeps its single byte in value3, leaving value1 and value2 unused.
                writer.Write(value3 == null ? (byte)0 : (byte)value3);
                break;
            case ActionType.Loop:
                // Loop's int defaults to 1 when the slot is null.
                writer.Write(value1 == null ? (int)1 : (int)value1);
                break;
            case ActionType.SetEquip:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                writer.Write(value2 == null ? "" : ((string)value2).Replace("\r", "").Replace("\n", ""));
                writer.Write(value3 == null ? (byte)0 : (byte)value3);
                break;
            case ActionType.SetCheckpoint:
                // Only one string is written. For streams below version 9, LoadFromStream first
                // reads and discards a second string, so this layout matches version 9 and later.
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
        }
    }

    /// <summary>
    /// Rebuilds an action from the bytes SaveToStream wrote, using loadedVersion to decide which
    /// optional fields are present. The caller must pass the version of the data being read,
    /// because nothing in an action's own bytes records it. A tag with no case, such as 28 or any
    /// value above 56, consumes only the tag byte and returns an action with just actionType set.
    /// Values come back boxed as string, float, int, bool or byte, the same types SaveToStream
    /// unboxes.
    /// </summary>
    public static EventAction LoadFromStream (BinaryReader reader, byte loadedVersion)
    {
        // Starting from a default struct means every field a case does not read stays null, zero
        // or Assign.
        EventAction action = new EventAction();
        // The cast does not check the byte against the defined members, so an unknown value passes
        // through as an undefined ActionType.
        action.actionType = (ActionType)reader.ReadByte();
        switch (action.actionType)
        {
            case ActionType.Exit:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                break;
            case ActionType.AddMessage:
                action.value1 = reader.ReadString();
                break;
            case ActionType.Wait:
                // Boxed as float, so the exact (float) unboxing in SaveToStream succeeds when the
                // action is saved again.
                action.value1 = reader.ReadSingle();
                break;
            case ActionType.SetActive:
                action.value2 = reader.ReadBoolean();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.DamageBlock:
                action.value1 = reader.ReadByte();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.DamageBlockArea:
                action.value1 = reader.ReadByte();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                action.pos2.x = reader.ReadInt32();
                action.pos2.y = reader.ReadInt32();
                break;
            case ActionType.StartDialogue:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                // Version 3 added value3 and version 7 added value4. At version 5, for example,
                // the reader consumes two strings and one bool, and value4 stays null, which
                // SaveToStream later writes as true.
                if (loadedVersion >= 3)
                {
                    action.value3 = reader.ReadBoolean();
                    if (loadedVersion >= 7)
                    {
                        action.value4 = reader.ReadBoolean();
                    }
                }
                else
                {
                    // Streams below version 3 carry no flag here; they load as true, the same
                    // default SaveToStream uses for a null slot.
                    action.value3 = true;
                }
                break;
            case ActionType.Speak:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                break;
            case ActionType.SetAllowConversation:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadBoolean();
                break;
            case ActionType.SetBehavior:
                action.value1 = reader.ReadString();
                action.value3 = reader.ReadByte();
                break;
            case ActionType.Walk:
                action.value1 = reader.ReadString();
                // value2 appears from version 2 and value3 from version 4. Each absent flag loads
                // as false, matching the save defaults, and the target cell is read last in every
                // version.
                if (loadedVersion >= 2)
                {
                    action.value2 = reader.ReadBoolean();
                }
                else
                {
                    action.value2 = false;
                }
                if (loadedVersion >= 4)
                {
                    action.value3 = reader.ReadBoolean();
                }
                else
                {
                    action.value3 = false;
                }
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.Follow:
                action.value1 = reader.ReadString();
                break;
            case ActionType.Unfollow:
                action.value1 = reader.ReadString();
                break;
            case ActionType.Teleport:
                action.value1 = reader.ReadString();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.ActivateEntity:
                action.value1 = reader.ReadString();
                break;
            case ActionType.SetProtection:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadBoolean();
                break;
            case ActionType.SetAggressiveness:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadBoolean();
                break;
            case ActionType.SetTarget:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                break;
            case ActionType.PlayAnimation:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                // PlayAnimation's flag is stored from version 8; earlier data loads it as false.
                if (loadedVersion >= 8)
                {
                    action.value3 = reader.ReadBoolean();
                }
                else
                {
                    action.value3 = false;
                }
                break;
            case ActionType.EntityFadeIn:
                action.value1 = reader.ReadString();
                break;
            case ActionType.EntityFadeOut:
                action.value1 = reader.ReadString();
                break;
            case ActionType.SetInteractable:
                action.value2 = reader.ReadBoolean();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.SetLocked:
                action.value2 = reader.ReadBoolean();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.SetPermission:
                action.value2 = reader.ReadBoolean();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.InteractWithObject:
                action.value1 = reader.ReadString();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.PlaySound:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadSingle();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.SetMusic:
                action.value1 = reader.ReadString();
                break;
            case ActionType.SetAmbient:
                action.value1 = reader.ReadString();
                break;
            case ActionType.SetZoom:
                action.value1 = reader.ReadSingle();
                break;
            case ActionType.MoveCamera:
                // Below version 6 no float is stored. Unlike the other versioned cases, value1 is
                // left null here rather than given a default.
                if (loadedVersion >= 6)
                {
                    action.value1 = reader.ReadSingle();
                }
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.FollowCamera:
                action.value1 = reader.ReadString();
                break;
            case ActionType.SetString:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                break;
            case ActionType.SetInt:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadInt32();
                // The operator byte is cast without a range check, so a value above 4 yields an
                // undefined OperatorType.
                action.operatorType = (OperatorType)reader.ReadByte();
                break;
            case ActionType.SetFloat:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadSingle();
                action.operatorType = (OperatorType)reader.ReadByte();
                break;
            case ActionType.SetBool:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadBoolean();
                break;
            case ActionType.SetTime:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadSingle();
                action.operatorType = (OperatorType)reader.ReadByte();
                break;
            case ActionType.CutsceneMode:
                action.value2 = reader.ReadBoolean();
                // value3 is stored from version 5; older data loads it as false.
                if (loadedVersion >= 5)
                {
                    action.value3 = reader.ReadBoolean();
                }
                else
                {
                    action.value3 = false;
                }
                break;
            case ActionType.SpawnItem:
                action.value1 = reader.ReadString();
                action.value3 = reader.ReadByte();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.DespawnItem:
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.SetClock:
                action.value1 = reader.ReadString();
                break;
            case ActionType.LookAt:
                action.value1 = reader.ReadString();
                action.value3 = reader.ReadByte();
                break;
            case ActionType.SetUI:
                action.value2 = reader.ReadBoolean();
                break;
            case ActionType.AddToContainer:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadInt32();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.RemoveFromContainer:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadInt32();
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.ClearContainer:
                action.pos1.x = reader.ReadInt32();
                action.pos1.y = reader.ReadInt32();
                break;
            case ActionType.CameraShake:
                // Read into value3 to match the slot SaveToStream writes from.
                action.value3 = reader.ReadByte();
                break;
            case ActionType.Loop:
                action.value1 = reader.ReadInt32();
                break;
            case ActionType.SetEquip:
                action.value1 = reader.ReadString();
                action.value2 = reader.ReadString();
                action.value3 = reader.ReadByte();
                break;
            case ActionType.SetCheckpoint:
                // From version 9 a single string is stored. Older streams held two strings: the
                // first is read and discarded so the position stays aligned, and the second
                // becomes value1.
                if (loadedVersion >= 9)
                {
                    action.value1 = reader.ReadString();
                }
                else
                {
                    reader.ReadString();
                    action.value1 = reader.ReadString();
                }
                break;
        }

        // If the stream ends partway through a case, BinaryReader throws EndOfStreamException
        // before this return, so a partly read action is never returned.
        return action;
    }
}
