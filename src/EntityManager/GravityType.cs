namespace EntityManager
{
    /// <summary>
    /// Where Gravity takes its value from; Custom uses the component's own gravity field.
    /// </summary>
    public enum GravityType
    {
        FromPhysics,
        FromPlanet,
        Custom
    }
}
