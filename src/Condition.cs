/*
 * Describes a single game-state test and evaluates it against player data, the clock, the
 * inventory or the technology database. Check picks a source based on type, reads the stored value
 * under name, and compares it with value1 using operatorType; an operator a branch doesn't handle
 * falls back to equality. SaveToStream and LoadFromStream share one layout: a type byte, the name
 * string, a type-dependent value, then an operator byte. ConditionGroup and EntityB read and write
 * conditions through this layout.
 */
using System.IO;
using UnityEngine;


public struct Condition
{
    public enum ConditionType
    {
        String,
        Int,
        Float,
        Bool,
        Time,
        HasItem,
        HasQuest,
        QuestStage,
        QuestOjective,
        QuestAllObjectives,
        HasTechnology,
    }

    public enum OperatorType
    {
        Equals,
        NotEquals,
        GreaterThan,
        LessThan,
        GreaterOrEqual,
        LessOrEqual,
    }

    /// <summary>
    /// Selects both how Check reads state and which shape of value1 SaveToStream and LoadFromStream
    /// expect.
    /// </summary>
    public ConditionType type;
    public string name;
    /// <summary>
    /// Boxed comparison value whose runtime type must match type: string for String, QuestStage and
    /// QuestOjective; int for Int and HasItem; float for Float; bool for Bool and Time. Unboxing
    /// throws InvalidCastException on any other type, for example a boxed int under Float.
    /// HasQuest, QuestAllObjectives and HasTechnology ignore it.
    /// </summary>
    public object value1;
    public OperatorType operatorType;

    public bool Check()
    {
        switch (type)
        {
            // Unset keys read as defaults (empty string, 0, 0 and false), so a condition on a key
            // that was never stored compares against that default.
            case ConditionType.String:
                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return GameManager.Instance.player.GetString(name, "") == (string)value1;
                    case OperatorType.NotEquals:
                        return GameManager.Instance.player.GetString(name, "") != (string)value1;
                }
            case ConditionType.Int:
                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return GameManager.Instance.player.GetInt(name, 0) == (int)value1;
                    case OperatorType.NotEquals:
                        return !(GameManager.Instance.player.GetInt(name, 0) == (int)value1);
                    case OperatorType.GreaterThan:
                        return GameManager.Instance.player.GetInt(name, 0) > (int)value1;
                    case OperatorType.LessThan:
                        return GameManager.Instance.player.GetInt(name, 0) < (int)value1;
                    case OperatorType.GreaterOrEqual:
                        return GameManager.Instance.player.GetInt(name, 0) >= (int)value1;
                    case OperatorType.LessOrEqual:
                        return GameManager.Instance.player.GetInt(name, 0) <= (int)value1;
                }
            case ConditionType.Float:
                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return (float)GameManager.Instance.player.GetFloat(name, 0) == (float)value1;
                    case OperatorType.NotEquals:
                        return !((float)GameManager.Instance.player.GetFloat(name, 0) == (float)value1);
                    case OperatorType.GreaterThan:
                        return (float)GameManager.Instance.player.GetFloat(name, 0) > (float)value1;
                    case OperatorType.LessThan:
                        return (float)GameManager.Instance.player.GetFloat(name, 0) < (float)value1;
                    case OperatorType.GreaterOrEqual:
                        return (float)GameManager.Instance.player.GetFloat(name, 0) >= (float)value1;
                    case OperatorType.LessOrEqual:
                        return (float)GameManager.Instance.player.GetFloat(name, 0) <= (float)value1;
                }
            case ConditionType.Bool:
                return GameManager.Instance.player.GetBool(name, false) == (bool)value1;
            case ConditionType.Time:
                // value1 sets the direction. True passes once the current time has reached the
                // stored time, and false passes while the current time is still earlier. An unset
                // time reads as double.MaxValue, so true fails and false passes until a time is
                // stored.
                if ((bool)value1)
                    return TimeManager.Instance.CurrentTime >= GameManager.Instance.player.GetTime(name, double.MaxValue);
                else
                    return TimeManager.Instance.CurrentTime < GameManager.Instance.player.GetTime(name, double.MaxValue);
            case ConditionType.HasItem:
                // The inventory receives both the required count and operatorType and does the
                // comparison itself.
                return MenuManager.Instance.inventory.HasItem(name, (int)value1, operatorType);
            case ConditionType.HasQuest:
                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return GameManager.Instance.player.HasQuest(name);
                    case OperatorType.NotEquals:
                        return !GameManager.Instance.player.HasQuest(name);
                }
            case ConditionType.QuestStage:
                string stage = GameManager.Instance.player.GetQuestStage(name);
                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return stage == (string)value1;
                    case OperatorType.NotEquals:
                        return stage != (string)value1;
                }
            // Passes only when the quest exists and the objective keyed by value1 is marked
            // completed; operatorType is not consulted.
            case ConditionType.QuestOjective:
                RiseQuest.QuestStatus quest = GameManager.Instance.player.GetQuest(name);
                if (quest != null)
                {
                    if (quest.objectives.TryGetValue((string)value1, out RiseQuest.ObjectiveStatus objective) && objective.completed)
                        return true;
                }
                return false;
            case ConditionType.QuestAllObjectives:
                quest = GameManager.Instance.player.GetQuest(name);
                // A player without this quest fails under both Equals and NotEquals.
                if (quest == null)
                    return false;

                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return quest.IsAllOjectivesCompleted();
                    case OperatorType.NotEquals:
                        return !quest.IsAllOjectivesCompleted();
                }
            case ConditionType.HasTechnology:
                Technology technology = TechnologyDatabase.Instance.Get(name);
                // An unknown technology name fails under either operator.
                if (technology == null)
                    return false;

                switch (operatorType)
                {
                    case OperatorType.Equals:
                    default:
                        return GameManager.Instance.player.HasTechnology(technology);
                    case OperatorType.NotEquals:
                        return !GameManager.Instance.player.HasTechnology(technology);
                }
        }

        // Reached only for a type outside the enum, such as an unexpected byte loaded from a
        // stream, because every listed case returns.
        return false;
    }

    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((byte)type);
        // Carriage returns and line feeds are stripped. A null name is written as an empty string
        // and loads back as empty, not null.
        writer.Write(name == null ? "" : name.Replace("\r", "").Replace("\n", ""));
        switch (type)
        {
            case ConditionType.String:
            case ConditionType.QuestStage:
            case ConditionType.QuestOjective:
                writer.Write(value1 == null ? "" : ((string)value1).Replace("\r", "").Replace("\n", ""));
                break;
            case ConditionType.Int:
                writer.Write((int)value1);
                break;
            case ConditionType.Float:
                writer.Write((float)value1);
                break;
            case ConditionType.Bool:
            case ConditionType.Time:
                writer.Write((bool)value1);
                break;
            // HasItem writes 0 for a null value. HasQuest, QuestAllObjectives and HasTechnology
            // write no value, so the operator byte follows the name directly.
            case ConditionType.HasItem:
                writer.Write(value1 == null ? 0 : (int)value1);
                break;
        }
        writer.Write((byte)operatorType);
    }

    public static Condition LoadFromStream(BinaryReader reader)
    {
        Condition condition = new Condition();
        // Reads must mirror SaveToStream field for field; one mismatch shifts every later read in
        // the shared stream.
        condition.type = (ConditionType)reader.ReadByte();
        condition.name = reader.ReadString();
        // Types with no stored value leave value1 null.
        switch (condition.type)
        {
            case ConditionType.String:
            case ConditionType.QuestStage:
            case ConditionType.QuestOjective:
                condition.value1 = reader.ReadString();
                break;
            case ConditionType.Int:
            case ConditionType.HasItem:
                condition.value1 = reader.ReadInt32();
                break;
            case ConditionType.Float:
                condition.value1 = reader.ReadSingle();
                break;
            case ConditionType.Bool:
            case ConditionType.Time:
                condition.value1 = reader.ReadBoolean();
                break;
        }
        condition.operatorType = (OperatorType)reader.ReadByte();
        return condition;
    }
}
