/// <summary>
/// Contract for things that can be set on fire through SetFire.
/// </summary>
public interface IFlammable
{
    void SetFire();
}
