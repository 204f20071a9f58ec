namespace RiseTalk
{
    /// <summary>
    /// One answer of a choice node and the node it leads to (-1 when it has none).
    /// </summary>
    public struct RT_Choice
    {
        public bool haveTransition;
        public int transition;
    }
}
