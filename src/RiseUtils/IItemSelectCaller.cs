namespace RiseUtils
{
    /// <summary>
    /// Receives the item picked in the item selection window, or hears that it was closed.
    /// </summary>
    public interface IItemSelectCaller
    {
        void Select(Item item);
        void SelectionCanceled();
    }
}
