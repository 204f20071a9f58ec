/// <summary>
/// Contract exposing a Permission flag that can be read and set.
/// </summary>
public interface IPermission
{
    bool Permission { get; set; }
}
