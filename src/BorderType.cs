/// <summary>
/// Which diagonal slope of a neighbouring block faces a liquid cell; None when it has none.
/// </summary>
public enum BorderType
{
    None,
    NW,
    NE,
    SW,
    SE
}
