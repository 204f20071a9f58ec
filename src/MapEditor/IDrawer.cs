namespace MapEditor
{
    /// <summary>
    /// A field editor the inspector draws, finds by field name and sends back to its pool.
    /// </summary>
    public interface IDrawer
    {
        string FieldName { get; }
        void Clear();
    }
}
