/*
 * Holds an ordered array of conditions that must all pass, and serializes them as an int count
 * followed by each condition's record.
 */
using System;
using System.IO;


public class ConditionGroup
{
    public Condition[] conditions;

    public ConditionGroup()
    {
        conditions = new Condition[0];
    }

    /// <summary>
    /// Copies into a new array, so changing a slot in one group leaves the other unchanged; each
    /// Condition struct is copied by value.
    /// </summary>
    public ConditionGroup(ConditionGroup other)
    {
        conditions = new Condition[other.conditions.Length];
        Array.Copy(other.conditions, conditions, other.conditions.Length);
    }

    /// <summary>
    /// Returns false at the first failing condition, so later checks are skipped. An empty array
    /// passes.
    /// </summary>
    public bool Check()
    {
        for (int i = 0; i < conditions.Length; i++)
        {
            if (!conditions[i].Check())
                return false;
        }
        return true;
    }

    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write(conditions.Length);
        for (int i = 0; i < conditions.Length; i++)
        {
            conditions[i].SaveToStream(writer);
        }
    }

    public static ConditionGroup LoadFromStream(BinaryReader reader)
    {
        ConditionGroup conditionGroup = new ConditionGroup();
        // The count read here sizes the array, and exactly that many condition records are then
        // read.
        conditionGroup.conditions = new Condition[reader.ReadInt32()];
        for (int i = 0; i < conditionGroup.conditions.Length; i++)
        {
            conditionGroup.conditions[i] = Condition.LoadFromStream(reader);
        }
        return conditionGroup;
    }
}
