namespace MapEditor
{
    /// <summary>
    /// Something the inspector can show: a title and the fields it draws.
    /// </summary>
    public interface IInspectable
    {
        string Title { get; }
        void DrawInspector(Inspector inspector);
    }
}
