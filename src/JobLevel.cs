using System;
using System.IO;

/// <summary>
/// A job an NPC can do and its level; the default value is Job.None at level 0.
/// </summary>
[Serializable]
public struct JobLevel
{
    public Job job;
    public byte level;

    public JobLevel(Job job, byte level)
    {
        this.job = job;
        this.level = level;
    }

    /// <summary>
    /// Writes two bytes: the job, then the level. LoadFromStream reads them back in that order.
    /// </summary>
    public void SaveToStream(BinaryWriter writer)
    {
        writer.Write((byte)job);
        writer.Write(level);
    }

    public static JobLevel LoadFromStream(BinaryReader reader)
    {
        Job job = (Job)reader.ReadByte();
        byte level = reader.ReadByte();
        return new JobLevel(job, level);
    }
}
