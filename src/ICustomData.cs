using System.IO;

/// <summary>
/// A world item component with saved state. SaveToStream writes the DataType tag (as a ushort)
/// first; LoadFromStream reads what follows the tag.
/// </summary>
public interface ICustomData
{
    CustomDataType DataType { get; }
    void SaveToStream(BinaryWriter writer);
    void LoadFromStream(BinaryReader reader, byte version);
}
