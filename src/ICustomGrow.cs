/// <summary>
/// A world item component that replaces WorldItem's own growth check.
/// </summary>
public interface ICustomGrow
{
    void GrowCheck();
}
