/// <summary>
/// A setting that the menus can put back to its default value.
/// </summary>
public interface IDefaultValue
{
    void SetDefault();
}
