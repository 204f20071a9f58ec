/// <summary>
/// A world item component that handles its item's activation itself.
/// </summary>
public interface ICustomActivation
{
    bool Activate(bool markToSave);
    void Deactivate(bool markToSave);
}
