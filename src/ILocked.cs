/// <summary>
/// Contract exposing a Locked flag that can be read and set.
/// </summary>
public interface ILocked
{
    bool Locked { get; set; }
}
