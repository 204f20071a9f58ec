/// <summary>
/// A named player variable with a typed value, as the map editor lists them. The type is cast to
/// and from the editor's dropdown index, so the order must not change.
/// </summary>
public struct VariableData
{
    public enum VarType
    {
        String,
        Bool,
        Int,
        Float,
        Time,
    }

    public string name;
    public object value;
    public VarType type;
}
