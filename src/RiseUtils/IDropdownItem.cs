namespace RiseUtils
{
    /// <summary>
    /// An entry of a RiseUtils.Dropdown, shown by its name.
    /// </summary>
    public interface IDropdownItem
    {
        string Name { get; }
    }
}
